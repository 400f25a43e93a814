/*
 * Runs MTK jobs through a LoggerLink, whose context reaches the logger over socat's
 * pseudo-terminals, then checks the sentences and settings the logger ended with, the context's
 * properties and the MTK model's flags. Answers arrive on their own time, so each check that
 * depends on one first polls with WaitFor until the condition holds or the wait fails the test.
 */
using System.Linq;
using LoggerLib.Common;
using LoggerLib.MTK;
using Xunit;

namespace LoggerLib.Tests
{
    public class JobMTKTests
    {
        [Fact]
        public void ActionCommandsReachTheLoggerAndLeaveTheQueue()
        {
            using (var link = new LoggerLink("transystem", LoggerLink.Image(100)))
            {
                MTKModel model = (MTKModel) link.Context.deviceModel;
                // Asking for the log status first makes the model see logging as active, so the
                // false at the end shows that STOPLOG's answer changed it.
                link.Context.execute(new MTKRequestDataCommand(MTKProperty.DATA_LOG_STATUS));
                LoggerLink.WaitFor(() => model.IsLoggingActive, "the logger's status: logging");
                link.Context.execute(new MTKActionCommand(ActionCommandType.HOTSTART));
                link.Context.execute(new MTKActionCommand(ActionCommandType.SET_LOG_TIME_INTERVAL, 10));
                link.Context.execute(new MTKActionCommand(ActionCommandType.STOPLOG));

                // Answered commands leave well before the three seconds a missing answer takes.
                LoggerLink.WaitFor(() => link.Context.cmdQueue.OutstandingCount == 0, "the answers", 2);
                // HOTSTART goes on the line as exactly this sentence, checksum included.
                Assert.Contains("$PMTK101*32", link.Logger.Received);
                // The interval of 10 is sent after PMTK182,1,3, and the logger keeps it as its log
                // time interval.
                Assert.Contains("$PMTK182,1,3,10*16", link.Logger.Received);
                Assert.Equal(10, link.Logger.LogTimeInterval);
                Assert.False(link.Logger.IsLogging);
                Assert.False(model.IsLoggingActive);

                link.Context.execute(new MTKActionCommand(ActionCommandType.SET_DEVICE_NAME, "TRIP"));
                // GetProperty gives false until the name has been read back, and null is then
                // compared, so polling goes on until the name reads TRIP.
                LoggerLink.WaitFor(() => "TRIP".Equals(link.Context.GetProperty("device-name", out object name) ? name : null), "the new name read back");
            }
        }

        [Fact]
        public void LogFormatIsSetAndAskedAgain()
        {
            using (var link = new LoggerLink("transystem", LoggerLink.Image(100)))
            {
                // The context asks for the format again after setting it, so the property shows
                // 0x1F once that answer is in, while the logger holds the value as unsigned.
                link.Context.execute(new MTKSetLogFormat(0x1F));

                LoggerLink.WaitFor(() => link.Context.GetProperty("log-format", out object format) && (int) format == 0x1F, "the new format");
                Assert.Equal(0x1Fu, link.Logger.LogFormat);
            }
        }

        [Fact]
        public void FullStatus()
        {
            // An image of 20000 bytes with no 0xFF makes the logger's memory read as 20000 bytes
            // used.
            using (var link = new LoggerLink("transystem", LoggerLink.Image(20000)))
            {
                MTKModel model = (MTKModel) link.Context.deviceModel;
                link.Context.execute(new MTKGetFullStatus());

                // Waiting on the name and an empty queue together lets the remaining status
                // answers arrive before the checks.
                LoggerLink.WaitFor(() => link.Context.GetProperty("device-name", out _) && link.Context.cmdQueue.OutstandingCount == 0, "the status");
                Assert.Equal(2, link.Context.GetProperty("log-status"));
                Assert.True(model.IsLoggingActive);
                Assert.Equal(20000, link.Context.GetProperty("mem-used"));
                Assert.Equal(2 * 1024 * 1024, model.MemSize);
                Assert.Equal(link.Logger.MtkRelease, link.Context.GetProperty("mtk-release"));
                Assert.Equal(1000, link.Context.GetProperty("fix-period"));
                Assert.Equal("LOGGER", link.Context.GetProperty("device-name"));
                Assert.Equal(5, link.Context.GetProperty("log-time-interval"));
            }
        }

        [Fact]
        public void EraseAndStopWaitingForIt()
        {
            using (var link = new LoggerLink("transystem", LoggerLink.Image(5000)))
            {
                MTKModel model = (MTKModel) link.Context.deviceModel;
                link.Context.execute(new MTKActionCommand(ActionCommandType.ERASE_LOG));
                LoggerLink.WaitFor(() => model.IsEraseOngoing, "the erase to start");
                LoggerLink.WaitFor(() => !model.IsEraseOngoing, "the erase to end");
                Assert.False(model.IsLogOrEraseOngoing);
                Assert.Equal(0, link.Logger.MemoryUsed);
                Assert.All(link.Logger.Memory.Take(5000), b => Assert.Equal(0xFF, b));

                // A ten-second erase keeps the second erase running, so the stop below has to end
                // the wait by itself within two seconds.
                link.Logger.EraseMilliseconds = 10000;
                link.Context.execute(new MTKActionCommand(ActionCommandType.ERASE_LOG));
                LoggerLink.WaitFor(() => model.IsEraseOngoing, "the second erase to start");
                link.Context.execute(new MTKActionCommand(ActionCommandType.STOP_WAITING_FOR_ERASE));
                LoggerLink.WaitFor(() => !model.IsEraseOngoing, "the wait to end", 2);
                Assert.True(model.IsStopErase);
            }
        }
    }
}
