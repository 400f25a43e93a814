// Stand-in for a GPS logger, used because no logger is attached: runs a StandInLogger on a port
// until Ctrl-C or SIGTERM.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace LoggerDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 3 || args.Length > 4)
            {
                Console.Error.WriteLine("usage: LoggerDevice <transystem|teldevia|skytraq6> <port path> <memory image file> [nmea file]");
                return 2;
            }
            string[] nmeaLines = args.Length == 4 ? File.ReadAllLines(args[3]) : null;
            using (StandInLogger logger = new StandInLogger(args[0], args[1], File.ReadAllBytes(args[2]), nmeaLines))
            using (ManualResetEventSlim stop = new ManualResetEventSlim())
            {
                Action<PosixSignalContext> onSignal = context =>
                {
                    context.Cancel = true;
                    stop.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
                {
                    Console.WriteLine("Stand-in for a GPS logger (" + args[0] + "), used because no logger is attached.");
                    logger.Start();
                    Console.WriteLine("Answering on " + args[1] + ", memory used " + logger.MemoryUsed + " bytes. Ctrl-C stops.");
                    stop.Wait();
                }
            }
            return 0;
        }
    }
}
