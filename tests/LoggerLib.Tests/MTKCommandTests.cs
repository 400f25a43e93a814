/*
 * Executes MTK and TELDEVIA commands on a context over a MemoryConnection and compares everything
 * written, in order, with the sentences each command should produce.
 */
using System.Collections.Concurrent;
using System.Linq;
using LoggerLib.Common;
using LoggerLib.MTK;
using LoggerLib.TELDEVIA;
using Xunit;

namespace LoggerLib.Tests
{
    public class MTKCommandTests
    {
        [Fact]
        public void CommandsClampAndFormatTheirSentences()
        {
            var connection = new MemoryConnection();
            using (DeviceContext dc = NMEATests.NewContext(connection, new BlockingCollection<object>()))
            {
                // Out-of-range values are clamped: 40000 becomes 36000, -5 becomes 1, a speed of 5
                // becomes 50, and a fix interval of 100 becomes 200 in PMTK300.
                new MTKActionCommand(ActionCommandType.SET_LOG_TIME_INTERVAL, 40000).execute(dc);
                new MTKActionCommand(ActionCommandType.SET_LOG_DISTANCE_INTERVAL, -5).execute(dc);
                new MTKActionCommand(ActionCommandType.SET_LOG_SPEED_INTERVAL, 5).execute(dc);
                new MTKActionCommand(ActionCommandType.SET_GPS_FIX_INTERVAL, 100).execute(dc);
                // True is sent as 1 and false as 2.
                new MTKActionCommand(ActionCommandType.SET_LOG_OVERWRITE, true).execute(dc);
                new MTKActionCommand(ActionCommandType.SET_LOG_OVERWRITE, false).execute(dc);
                new MTKActionCommand(ActionCommandType.SET_SBAS_TEST_ENABLED, true).execute(dc);
                new TELDEVIAActionCommand(ActionCommandType.SET_DEVICE_NAME, "Bob").execute(dc);
                // 0x1C001 goes out as 00000001 and 0xE03F as it is, each as eight hex digits.
                new MTKSetLogFormat(0x1C001).execute(dc);
                new MTKSetLogFormat(0xE03F).execute(dc);

                string[] expected =
                {
                    "PMTK182,1,3,36000", "PMTK182,1,4,1", "PMTK182,1,5,50", "PMTK300,200,0,0,0.0,0.0",
                    "PMTK182,1,6,1", "PMTK182,1,6,2", "PMTK319,0", "PTSI002,1,Bob",
                    "PMTK182,1,2,00000001", "PMTK182,1,2,0000E03F"
                };
                // The changed log format is asked for again by the controller.
                string written = connection.WrittenText.Replace(NMEATests.Sentence("PMTK182,2,2"), "");
                // Sentence adds the $, checksum and line end to each expected body before the
                // texts are compared.
                Assert.Equal(string.Concat(expected.Select(NMEATests.Sentence)), written);
            }
            // HOTSTART takes no value, so constructing it with one throws.
            Assert.Throws<LoggerException>(() => new MTKActionCommand(ActionCommandType.HOTSTART, 5));
        }
    }
}
