using System.Collections.Generic;

namespace LoggerLib.Skytraq
{
    /// <summary>
    /// Decodes Skytraq binary frames. After the acknowledgement of a log sector request (0x1D),
    /// the next logPayloadSize bytes are raw log data and come out as one SkytraqLogBlock.
    /// </summary>
    public class SkytraqBinReaderState : LinkDecoderState
    {
        private const byte MID_GET_LOG_SECTOR = 0x1D;
        private const byte MID_ACK = 0x83;

        /// <summary>
        /// Size of the log block that follows the acknowledgement of a sector request.
        /// </summary>
        public int logPayloadSize;

        private readonly List<byte> frame = new List<byte>();
        private byte[] block;
        private int blockCount;

        /// <summary>
        /// Returns the next frame or log block, or null when the bytes run out first; a partial
        /// one carries over to the next call. A frame with a bad checksum or end, and stray bytes
        /// before A0 A1, are skipped.
        /// </summary>
        public object getDataPacket(DeviceContext context)
        {
            while (!context.SerialBuffer.IsEmpty)
            {
                byte b = context.SerialBuffer.getReadBufferByte();
                if (block != null)
                {
                    block[blockCount++] = b;
                    if (blockCount == block.Length)
                    {
                        SkytraqLogBlock result = new SkytraqLogBlock {data = block};
                        block = null;
                        return result;
                    }
                    continue;
                }
                frame.Add(b);
                if ((frame.Count == 1 && b != 0xA0) || (frame.Count == 2 && b != 0xA1))
                {
                    frame.Clear();
                    if (b == 0xA0)
                    {
                        frame.Add(b);
                    }
                    continue;
                }
                if (frame.Count < 4)
                {
                    continue;
                }
                int payloadLength = (frame[2] << 8) | frame[3];
                if (frame.Count < payloadLength + 7)
                {
                    continue;
                }
                bool isValid = payloadLength > 0 && frame[payloadLength + 4] == SkytraqTransportMessageModel.Checksum(frame, payloadLength)
                               && frame[payloadLength + 5] == 0x0D && frame[payloadLength + 6] == 0x0A;
                byte[] body = isValid ? frame.GetRange(5, payloadLength - 1).ToArray() : null;
                byte id = frame[4];
                frame.Clear();
                if (!isValid)
                {
                    LoggerLibUtils.debugInfo("Skytraq frame skipped");
                    continue;
                }
                if (id == MID_ACK && body.Length > 0 && body[0] == MID_GET_LOG_SECTOR && logPayloadSize > 0)
                {
                    block = new byte[logPayloadSize];
                    blockCount = 0;
                }
                return new SkytraqTransportMessageModel(id, body);
            }
            return null;
        }

        public void exitState(DeviceContext context)
        {
        }

        /// <summary>
        /// Drops any frame or block that was half read.
        /// </summary>
        public void enterState(DeviceContext context)
        {
            frame.Clear();
            block = null;
        }
    }
}
