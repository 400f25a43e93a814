/*
 * Runs one command-line session with a logger. It opens the given serial port, asks for status,
 * gathers positions into track files, then downloads the used log into log.bin. Event handlers on
 * the device context share the positions list and the last-position time with Main under a lock,
 * and a reset event tells Main the download ended. Skytraq loggers skip the position and track
 * steps. Exit codes are 2 for bad arguments, 1 for a LoggerException and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LoggerLib;
using LoggerLib.Formats;
using LoggerLib.MTK;
using LoggerLib.NMEA;
using LoggerLib.Skytraq;
using LoggerLib.TELDEVIA;

namespace LoggerExample
{
    /// <summary>
    /// Connects to a logger, prints its status, writes the positions it sends into track files and
    /// downloads its log into log.bin.
    /// Usage: LoggerExample &lt;transystem|teldevia|skytraq6&gt; &lt;port path&gt; &lt;output folder&gt;
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Bounds both the wait for the logger to report its memory use and the wait for the
        /// download to end.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(60);

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: LoggerExample <transystem|teldevia|skytraq6> <port path> <output folder>");
                return 2;
            }
            string type = args[0];
            string output = args[2];
            Directory.CreateDirectory(output);
            try
            {
                using (DeviceContext dc = DeviceContextFactory.GetNewDeviceContext(type, null))
                {
                    var positions = new List<GPSRecord>();
                    // Starts at now, so if no position ever arrives, the wait loop below ends
                    // about a second after this line.
                    DateTime lastPosition = DateTime.Now;
                    var downloadDone = new ManualResetEventSlim();

                    dc.loggerEventHandler += (s, e) =>
                    {
                        Console.WriteLine("event {0} {1}", e.type, e.arg);
                        if (e.type == GpsEvent.LOG_DOWNLOAD_DONE)
                        {
                            // Main waits on this, for at most Patience, once a download has
                            // started.
                            downloadDone.Set();
                        }
                        else if (e.type == GpsEvent.DOWNLOAD_STATE_CHANGE)
                        {
                            Console.WriteLine("progress {0}%", progress(dc));
                        }
                    };
                    dc.PropertyChanged += (s, e) => Console.WriteLine("{0} = {1}", e.PropertyName, dc.GetProperty(e.PropertyName));
                    dc.deviceModel.PropertyChanged += (s, e) => Console.WriteLine("model {0} changed", e.PropertyName);
                    dc.RcvdDataPacketEvent += (s, e) =>
                    {
                        // The model subscribed first, so it has already read the sentence.
                        NMEAData nmea = e.Packet as NMEAData;
                        // Each GPRMC or GPGGA sentence adds one record, so a fix reported by both
                        // sentences adds two.
                        if (nmea != null && (nmea[0] == "GPRMC" || nmea[0] == "GPGGA"))
                        {
                            // The same lock guards lastPosition, which the wait loop in Main
                            // reads.
                            lock (positions)
                            {
                                positions.Add(dc.deviceModel.gpsPos.Clone());
                                lastPosition = DateTime.Now;
                            }
                        }
                    };

                    var connection = new StdSerialConnection(args[1]);
                    connection.Connect();
                    dc.sp = connection;

                    // Skytraq loggers only get a log status request: no positions are gathered and
                    // no track files are written.
                    if (type == DeviceContext.DEVICE_TYPE_SKYTRAQ_VENUS6)
                    {
                        dc.execute(new SkytraqCmdGetLogStatus());
                    }
                    else
                    {
                        if (type == DeviceContext.DEVICE_TYPE_TELDEVIA)
                        {
                            dc.execute(new TELDEVIAGetModelID());
                            dc.execute(new TELDEVIAGetUserID());
                            // startDownload waits for the mem-used property, so it is asked for
                            // here.
                            dc.execute(new MTKRequestDataCommand(MTKProperty.DATA_MEM_USED));
                        }
                        else
                        {
                            dc.execute(new MTKGetFullStatus());
                        }

                        // Positions come until none has come for a second.
                        while (true)
                        {
                            Thread.Sleep(200);
                            lock (positions)
                            {
                                // Checked every 200 ms, so the loop ends 1.0 to 1.2 s after the
                                // last position; while positions keep coming it has no other
                                // limit.
                                if (DateTime.Now - lastPosition > TimeSpan.FromSeconds(1))
                                {
                                    break;
                                }
                            }
                        }
                        if (type == DeviceContext.DEVICE_TYPE_TELDEVIA)
                        {
                            Console.WriteLine("model {0}", ((MTKModel) dc.deviceModel).device);
                        }
                        writeTracks(positions, output);
                    }

                    // FileMode.Create replaces any earlier log.bin; the file is closed when this
                    // block ends, after the download is done or the wait has thrown.
                    using (var log = new FileStream(Path.Combine(output, "log.bin"), FileMode.Create))
                    {
                        if (startDownload(dc, log))
                        {
                            if (!downloadDone.Wait(Patience))
                            {
                                throw new LoggerException("The log download did not end");
                            }
                        }
                    }
                }
                return 0;
            }
            catch (LoggerException e)
            {
                Console.Error.WriteLine(e);
                return 1;
            }
        }

        /// <summary>
        /// Starts the download of the whole used log, once the logger told how much it holds.
        /// </summary>
        private static bool startDownload(DeviceContext dc, Stream log)
        {
            SkytraqVenus6Model skytraq = dc.deviceModel as SkytraqVenus6Model;
            DateTime until = DateTime.Now + Patience;
            object used;
            // Skytraq waits until the memory size is non-zero. Others wait until the mem-used
            // property exists and every queued or sent command is answered or dropped, so the
            // status replies are in before download commands are sent.
            while (skytraq != null ? skytraq.memSize == 0 : !dc.GetProperty("mem-used", out used) || dc.cmdQueue.OutstandingCount != 0)
            {
                if (DateTime.Now > until)
                {
                    throw new LoggerException("The logger did not tell its memory used");
                }
                Thread.Sleep(100);
            }
            if (skytraq != null)
            {
                Console.WriteLine("log status: {0} of {1} bytes used, logging {2}, overwrite {3}, time {4}-{5} s, distance {6}-{7} m, speed {8}-{9} km/h",
                        skytraq.memUsed, skytraq.memSize, skytraq.IsDataLogEnabled, skytraq.IsLogOverwriteMode, skytraq.MinTime,
                        skytraq.MaxTime, skytraq.MinDistance, skytraq.MaxDistance, skytraq.MinSpeed, skytraq.MaxSpeed);
            }
            // mem-used is the name MTKModel.setValue gives DATA_MEM_USED (DATA_ removed, lower
            // case, '_' to '-'), holding the int parsed from hex.
            int memUsed = skytraq != null ? skytraq.memUsed : (int) dc.GetProperty("mem-used");
            Console.WriteLine("downloading {0} bytes", memUsed);
            // An empty log gives false, so Main does not wait for a download-done event.
            if (memUsed == 0)
            {
                return false;
            }
            if (skytraq != null)
            {
                // Skytraq gets memUsed - 1 (8191 for 8192 bytes) where MTK gets memUsed itself.
                // The sizes 4096 and 0x800 match the longest answer CommandQueue allows for in its
                // time-out: 4096 bytes, or 0x800 bytes as 4096 hex digits.
                skytraq.initLogDownload(log, 0, memUsed - 1, 4096, false);
            }
            else
            {
                ((MTKModel) dc.deviceModel).mtkLogHandler.getLogInit(log, 0, memUsed, 0x800, false, true);
            }
            return true;
        }

        private static int progress(DeviceContext dc)
        {
            SkytraqVenus6Model skytraq = dc.deviceModel as SkytraqVenus6Model;
            // Any other model is read as an MTKModel, through its log download handler.
            return skytraq != null ? skytraq.LogDownloadProgressPercent : ((MTKModel) dc.deviceModel).mtkLogHandler.LogDownloadProgressPercent;
        }

        private static void writeTracks(List<GPSRecord> positions, string output)
        {
            // The folder is passed through the static VariableLibrary.CurrentDirectory, set before
            // the builder is created.
            VariableLibrary.CurrentDirectory = output;
            var builder = new GMAPV3Builder();
            builder.Initialise();
            foreach (GPSRecord position in positions)
            {
                builder.addLogRecord(position);
            }
            builder.FinaliseFile();
            Console.WriteLine("{0} positions written to track files in {1}", positions.Count, output);
        }
    }
}
