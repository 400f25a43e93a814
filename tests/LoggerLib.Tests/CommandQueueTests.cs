/*
 * Checks two rules of the command queue against an in-memory connection. A command that throws is
 * reported on both the exception handler and the general event handler, and the next queued
 * command is still written. A command queued with true stays outstanding after it is sent, and is
 * dropped only after a time-out when no answer comes.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using LoggerLib.NMEA;
using Xunit;

namespace LoggerLib.Tests
{
    public class CommandQueueTests
    {
        /// <summary>
        /// Throws on every execute, so the queue's handling of a failing command can be watched.
        /// </summary>
        private class FailingCommand : DeviceCommand
        {
            public override void execute(DeviceContext context)
            {
                throw new LoggerException("broken");
            }
        }

        [Fact]
        public void ExceptionOfACommandIsReportedAndSendingGoesOn()
        {
            var connection = new MemoryConnection();
            var events = new BlockingCollection<LoggerEventArgs>();
            var exceptions = new BlockingCollection<LoggerEventArgs>();
            using (DeviceContext dc = NMEATests.NewContext(connection, new BlockingCollection<object>()))
            {
                dc.loggerEventHandler += (s, e) => events.Add(e);
                dc.loggerExceptionEventHandler += (s, e) => exceptions.Add((LoggerEventArgs) e);
                dc.cmdQueue.Enqueue(new FailingCommand());
                dc.cmdQueue.Enqueue(new NMEACommand("PMTK000", false));

                LoggerEventArgs args;
                Assert.True(exceptions.TryTake(out args, 2000));
                Assert.Equal("broken", ((LoggerException) args.arg).Message);
                Assert.True(events.TryTake(out args, 2000));
                Assert.Equal(GpsEvent.EXCEPTION, args.type);
                // The written text must equal this one sentence exactly, so the failing command
                // wrote nothing before it threw.
                Assert.True(SpinWait.SpinUntil(() => connection.WrittenText == NMEATests.Sentence("PMTK000"), 2000));
            }
        }

        [Fact]
        public void UnansweredCommandIsDroppedAfterTimeOut()
        {
            var connection = new MemoryConnection();
            using (DeviceContext dc = NMEATests.NewContext(connection, new BlockingCollection<object>()))
            {
                dc.cmdQueue.Enqueue(new NMEACommand("PMTK000", true));
                Assert.True(SpinWait.SpinUntil(() => connection.WrittenText.Length != 0, 2000));
                Stopwatch sent = Stopwatch.StartNew();
                Assert.Equal(1, dc.cmdQueue.OutstandingCount);

                Assert.True(SpinWait.SpinUntil(() => dc.cmdQueue.OutstandingCount == 0, 6000));
                // Nothing ever answers, so only the time-out can drop the command; it is expected
                // no sooner than 2.5 s and no later than 6 s after the send.
                Assert.InRange(sent.Elapsed, TimeSpan.FromSeconds(2.5), TimeSpan.FromSeconds(6));
            }
        }
    }
}
