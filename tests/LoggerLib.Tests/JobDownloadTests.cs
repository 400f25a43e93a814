using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LoggerLib.Common;
using LoggerLib.MTK;
using Xunit;

namespace LoggerLib.Tests
{
    public class JobDownloadTests
    {
        /// <summary>
        /// Starts a link and waits until the full status is answered, with the device name known
        /// and no command outstanding, so each download starts from a model whose status has been
        /// read.
        /// </summary>
        private static LoggerLink statusKnown(int imageSize)
        {
            var link = new LoggerLink("transystem", LoggerLink.Image(imageSize));
            link.Context.execute(new MTKGetFullStatus());
            LoggerLink.WaitFor(() => link.Context.GetProperty("device-name", out _) && link.Context.cmdQueue.OutstandingCount == 0, "the status");
            return link;
        }

        private static void assertEqualsMemory(LoggerLink link, MemoryStream stream)
        {
            byte[] data = stream.ToArray();
            Assert.Equal(link.Logger.Memory.Take(data.Length), data);
        }

        [Fact]
        public void Download()
        {
            using (LoggerLink link = statusKnown(20000))
            {
                MTKModel model = (MTKModel) link.Context.deviceModel;
                var stream = new MemoryStreamAlwaysOpen();
                model.mtkLogHandler.getLogInit(stream, 0, 20000, 0x800, false, true);

                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                Assert.Equal(GpsEvent.LOG_DOWNLOAD_DONE, link.Events.Take());
                // The first 64 KiB block holds data, so the next one is read too.
                Assert.Equal(0x20000, stream.Length);
                assertEqualsMemory(link, stream);
                // The logger is expected to receive a PMTK182,5 sentence during the download and
                // to be logging again once it ends.
                Assert.Contains(link.Logger.Received, s => s.StartsWith("$PMTK182,5*"));
                LoggerLink.WaitFor(() => link.Logger.IsLogging && model.IsLoggingActive, "logging on again");
            }
        }

        [Fact]
        public void SmartDownloadResumesOrAsksAndCancels()
        {
            using (LoggerLink link = statusKnown(0x14000))
            {
                MTKLogDownloadHandler handler = ((MTKModel) link.Context.deviceModel).mtkLogHandler;
                var stream = new MemoryStreamAlwaysOpen();
                // The stream already holds the first 0x11000 bytes exactly as in memory. The
                // handler is expected to read a range at 0x200 and nothing from address 0. Because
                // the data reaches 0x14000, inside the second 64 KiB block, the stream ends one
                // block later, at 0x30000.
                stream.Write(link.Logger.Memory, 0, 0x11000);
                handler.getLogInit(stream, 0, 0x14000, 0x800, true, false);

                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                Assert.Equal(0x30000, stream.Length);
                assertEqualsMemory(link, stream);
                Assert.Contains("$PMTK182,7,00000200,00000200*22", link.Logger.Received);
                Assert.DoesNotContain(link.Logger.Received, s => s.StartsWith("$PMTK182,7,00000000"));

                // Saved when the log ended at 0x12000, in a block not yet finished (its first two
                // bytes still 0xFF): the download resumes in that block and gets what came since.
                byte[] saved = link.Logger.Memory.Take(0x20000).ToArray();
                Array.Fill(saved, (byte) 0xFF, 0x12000, 0xE000);
                saved[0x10000] = saved[0x10001] = 0xFF;
                stream = new MemoryStreamAlwaysOpen();
                stream.Write(saved, 0, saved.Length);
                handler.getLogInit(stream, 0, 0x14000, 0x800, true, false);
                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                // Only 0x12000 to 0x14000 is compared, the part that was erased in the saved copy
                // and had to be fetched again.
                Assert.Equal(link.Logger.Memory.Skip(0x12000).Take(0x2000), stream.ToArray().Skip(0x12000).Take(0x2000));

                stream = new MemoryStreamAlwaysOpen();
                // A stream whose data differs from the logger's makes the handler raise an event
                // and wait for a reply; replying true lets it overwrite the stream with a full
                // download.
                stream.Write(LoggerLink.Image(0x11000, 3), 0, 0x11000);
                handler.getLogInit(stream, 0, 0x14000, 0x800, true, false);
                link.WaitForEvent(GpsEvent.DOWNLOAD_DATA_NOT_SAME_NEEDS_REPLY);
                handler.replyToOkToOverwrite(true);
                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                Assert.Equal(0x30000, stream.Length);
                assertEqualsMemory(link, stream);

                handler.getLogInit(new MemoryStreamAlwaysOpen(), 0, 0x14000, 0x800, false, false);
                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_STARTED);
                link.Context.execute(new MTKActionCommand(ActionCommandType.CANCEL_GETLOG));
                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_CANCELED);
                Assert.Equal(GpsEvent.LOG_DOWNLOAD_DONE, link.Events.Take());
            }
        }

        /// <summary>
        /// Answers each read the library writes with the bytes (address % 251), shifting the first
        /// answer by 0x800 when asked to, as a logger that lost its place would.
        /// </summary>
        private static void answerReads(MemoryConnection connection, bool firstAnswerWrong, System.Threading.CancellationToken stop)
        {
            // answered counts requests across every pass and every download, so each request is
            // answered once and only the very first answer overall carries the shifted address.
            int answered = 0;
            while (!stop.IsCancellationRequested)
            {
                // The whole written text is searched on each pass, and the requests already
                // answered are skipped by their index.
                MatchCollection reads = Regex.Matches(connection.WrittenText, @"PMTK182,7,([0-9A-F]{8}),([0-9A-F]{8})");
                for (; answered < reads.Count; answered++)
                {
                    int address = Convert.ToInt32(reads[answered].Groups[1].Value, 16);
                    int size = Convert.ToInt32(reads[answered].Groups[2].Value, 16);
                    string data = string.Concat(Enumerable.Range(address, size).Select(a => (a % 251).ToString("X2")));
                    int shown = firstAnswerWrong && answered == 0 ? address + 0x800 : address;
                    // Each answer is a data sentence with the shown address and the bytes,
                    // followed by the acknowledgement sentence for command 182,7.
                    connection.Receive(NMEATests.Sentence(string.Format("PMTK182,8,{0:X8},{1}", shown, data)) + NMEATests.Sentence("PMTK001,182,7,3"));
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void DownloadRecoversFromAWrongAnswerAndFailsAfterThreeTries()
        {
            var connection = new MemoryConnection();
            var events = new System.Collections.Concurrent.BlockingCollection<GpsEvent>();
            using (DeviceContext dc = NMEATests.NewContext(connection, new System.Collections.Concurrent.BlockingCollection<object>()))
            using (var stop = new System.Threading.CancellationTokenSource())
            {
                dc.loggerEventHandler += (s, e) => events.Add(e.type);
                MTKLogDownloadHandler handler = ((MTKModel) dc.deviceModel).mtkLogHandler;
                var stream = new MemoryStreamAlwaysOpen();
                var responder = System.Threading.Tasks.Task.Run(() => answerReads(connection, true, stop.Token));
                // The range 0 to 0x100 lies in the first block, and the stream is expected to
                // receive exactly one 64 KiB block of the address % 251 pattern.
                handler.getLogInit(stream, 0, 0x100, 0x800, false, false);

                LoggerLink.WaitFor(() => events.Contains(GpsEvent.LOG_DOWNLOAD_DONE), "the download");
                Assert.Contains(GpsEvent.LOG_DOWNLOAD_SUCCESS, events);
                Assert.Equal(Enumerable.Range(0, 0x10000).Select(a => (byte) (a % 251)), stream.ToArray());
                // Two reads from address 0: the first answer, which shows address 0x800, is
                // rejected and the same read is sent again.
                Assert.Equal(2, Regex.Matches(connection.WrittenText, "PMTK182,7,00000000,").Count);

                // A stream that cannot take the last block: the download ends canceled, not also
                // successful.
                events = new System.Collections.Concurrent.BlockingCollection<GpsEvent>();
                // A MemoryStream over a fixed array cannot grow, so after 0xF800 bytes the last
                // 0x800-byte block, which would end at 0x10000, cannot be written.
                handler.getLogInit(new MemoryStream(new byte[0xF800]), 0, 0x100, 0x800, false, false);
                LoggerLink.WaitFor(() => events.Contains(GpsEvent.LOG_DOWNLOAD_DONE) && dc.cmdQueue.OutstandingCount == 0, "the canceled download");
                Assert.Contains(GpsEvent.LOG_DOWNLOAD_CANCELED, events);
                Assert.DoesNotContain(GpsEvent.LOG_DOWNLOAD_SUCCESS, events);
                stop.Cancel();
                responder.Wait();

                // Nothing answers now: the read is sent again after each time-out until it was
                // tried three times, and then the download fails.
                events = new System.Collections.Concurrent.BlockingCollection<GpsEvent>();
                int writtenBefore = connection.WrittenText.Length;
                // With the responder stopped, every read runs into its time-out.
                handler.getLogInit(new MemoryStreamAlwaysOpen(), 0, 0x100, 0x800, false, false);
                LoggerLink.WaitFor(() => events.Contains(GpsEvent.LOG_DOWNLOAD_DONE), "the failure", 20);
                Assert.Contains(GpsEvent.LOG_DOWNLOAD_FAIL, events);
                Assert.Equal(3, Regex.Matches(connection.WrittenText.Substring(writtenBefore), "PMTK182,7,00000000,").Count);
                // A failed download leaves no log read or erase marked as ongoing.
                Assert.False(((MTKModel) dc.deviceModel).IsLogOrEraseOngoing);
            }
        }
    }
}
