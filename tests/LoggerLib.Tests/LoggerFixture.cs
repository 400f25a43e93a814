using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using LoggerDevice;
using Xunit;

// The device context factory keeps its contexts in one static dictionary, and the job tests
// time the logger's answers, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LoggerLib.Tests
{
    /// <summary>
    /// A context on a StdSerialConnection, linked by socat through two pseudo-terminals to the
    /// stand-in logger, as a user's program reaches a logger on a serial port.
    /// </summary>
    public sealed class LoggerLink : IDisposable
    {
        public readonly StandInLogger Logger;
        public readonly DeviceContext Context;
        public readonly StdSerialConnection Connection;
        public readonly BlockingCollection<GpsEvent> Events = new BlockingCollection<GpsEvent>();
        private readonly Process socat;
        private readonly string folder;

        public LoggerLink(string type, byte[] image, string[] nmeaLines = null)
        {
            folder = Path.Combine(Path.GetTempPath(), "loggerlink-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            socat = Process.Start("socat", string.Format("pty,raw,echo=0,link={0}/logger pty,raw,echo=0,link={0}/app", folder));
            WaitFor(() => File.Exists(folder + "/logger") && File.Exists(folder + "/app"), "socat's pseudo-terminals");
            Logger = new StandInLogger(type, folder + "/logger", image, nmeaLines);
            Logger.Start();
            Context = DeviceContextFactory.GetNewDeviceContext(type, null);
            Context.loggerEventHandler += (s, e) => Events.Add(e.type);
            Connection = new StdSerialConnection(folder + "/app");
            Connection.Connect();
            Context.sp = Connection;
        }

        /// <summary>
        /// Bytes that are never 0xFF, so the logger's memory reads as used.
        /// </summary>
        public static byte[] Image(int size, int seed = 7)
        {
            byte[] image = new byte[size];
            for (int i = 0; i < size; i++)
            {
                image[i] = (byte) ((i * seed + i / 251) % 251);
            }
            return image;
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 10)
        {
            DateTime until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Waited in vain for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Takes the events up to the one of the given type and checks it comes.
        /// </summary>
        public void WaitForEvent(GpsEvent type, int seconds = 20)
        {
            GpsEvent e;
            do
            {
                Assert.True(Events.TryTake(out e, seconds * 1000), "No event " + type);
            } while (e != type);
        }

        public void Dispose()
        {
            Context.Dispose();
            Logger.Dispose();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
