/*
 * Checks Skytraq framing, the bodies two commands build, and how the binary reader sorts a byte
 * stream into frames and log blocks.
 */
using System.Collections.Concurrent;
using System.Linq;
using LoggerLib.Skytraq;
using Xunit;

namespace LoggerLib.Tests
{
    public class SkytraqTests
    {
        [Fact]
        public void FrameHasLengthPayloadAndChecksum()
        {
            // A0 A1, a big-endian length of 3 covering the id and two payload bytes, the id 02 and
            // payload, the checksum 0x13 as 02 XOR 01 XOR 10, then 0D 0A.
            Assert.Equal(new byte[] {0xA0, 0xA1, 0x00, 0x03, 0x02, 0x01, 0x10, 0x13, 0x0D, 0x0A},
                new SkytraqTransportMessageModel(0x02, new byte[] {0x01, 0x10}).Message);
            Assert.Equal(new byte[] {0xA0, 0xA1, 0x00, 0x01, 0x04, 0x04, 0x0D, 0x0A},
                new SkytraqTransportMessageModel(0x04, null).Message);
        }

        [Fact]
        public void CommandPayloads()
        {
            // The middle body byte follows the rate, 00 for 4800, 05 for 115200 and 06 for 230400;
            // true sets the last byte to 01, the third argument sets the first, and 2400 is
            // refused.
            Assert.EndsWith("id:05 body:000000", new SkytraqCmdSetBaudRate(4800).ToString());
            Assert.EndsWith("id:05 body:000501", new SkytraqCmdSetBaudRate(115200, true).ToString());
            Assert.EndsWith("id:05 body:010600", new SkytraqCmdSetBaudRate(230400, false, 1).ToString());
            Assert.Throws<LoggerException>(() => new SkytraqCmdSetBaudRate(2400));

            // Each of the six numbers goes out as four big-endian bytes, 3600 as 00000E10,
            // followed by 01 for true or 00 for false and a closing 00.
            Assert.EndsWith("id:18 body:00000E1000000005000003E80000000A000000C8000000010100",
                new SkytraqCmdSetLogConditions(3600, 5, 1000, 10, 200, 1, true).ToString());
            Assert.EndsWith("000000010000", new SkytraqCmdSetLogConditions(0, 0, 0, 0, 0, 1, false).ToString());
        }

        [Fact]
        public void ReaderSkipsBadFramesAndReadsTheLogBlock()
        {
            var connection = new MemoryConnection();
            var packets = new BlockingCollection<object>();
            connection.Connect();
            using (DeviceContext dc = DeviceContextFactory.GetNewDeviceContext(DeviceContext.DEVICE_TYPE_SKYTRAQ_VENUS6, null))
            {
                dc.sp = connection;
                dc.RcvdDataPacketEvent += (s, e) => packets.Add(e.Packet);
                ((SkytraqBinReaderState) dc.state).logPayloadSize = 4;

                byte[] bad = new SkytraqTransportMessageModel(0x84, new byte[] {0x05}).Message;
                // Flipping the checksum byte, third from the end, gets this frame dropped; the 00
                // A0 13 after it is an A0 with no A1.
                bad[bad.Length - 3] ^= 0xFF;
                byte[] ack = new SkytraqTransportMessageModel(0x83, new byte[] {0x1D}).Message;
                // With logPayloadSize set to 4, these header-like bytes come out as a log block of
                // four raw bytes.
                byte[] block = {0xA0, 0xA1, 0x00, 0x01};
                connection.Receive(bad.Concat(new byte[] {0x00, 0xA0, 0x13}).Concat(ack).Concat(block).ToArray());

                object packet;
                Assert.True(packets.TryTake(out packet, 2000));
                var message = Assert.IsType<SkytraqTransportMessageModel>(packet);
                Assert.Equal(0x83, message.MessageID);
                Assert.Equal(new byte[] {0x1D}, message.MessageBody);
                Assert.True(packets.TryTake(out packet, 2000));
                Assert.Equal(block, Assert.IsType<SkytraqLogBlock>(packet).data);
            }
        }
    }
}
