// Stand-in for a GPS logger, used because no logger is attached: it answers the library on a
// serial line (or one end of a pty pair) from a log memory and settings of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace LoggerDevice
{
    /// <summary>
    /// A logger of type "transystem" or "teldevia" (NMEA sentences) or "skytraq6" (binary frames).
    /// Every answer is computed from its memory and settings, which the library's commands change.
    /// </summary>
    public partial class StandInLogger : IDisposable
    {
        const int NmeaMemorySize = 2 * 1024 * 1024;
        const int SectorSize = 4096;
        const int SectorCount = 256;

        readonly string type;
        readonly string portPath;
        readonly string[] nmeaLines;
        readonly byte[] memory;
        int memoryUsed;
        readonly object stateLock = new object();
        readonly object writeLock = new object();
        readonly List<string> received = new List<string>();
        readonly List<byte> receivedIds = new List<byte>();
        SerialPort serialPort;
        Stream stream;
        volatile bool stopped;
        bool anyByteReceived;

        /// <summary>The memory holds the image's bytes, then 0xFF (erased flash).</summary>
        public StandInLogger(string type, string portPath, byte[] image, string[] nmeaLines = null)
        {
            if (type != "transystem" && type != "teldevia" && type != "skytraq6")
                throw new ArgumentException("Unknown logger type: " + type);
            this.type = type;
            this.portPath = portPath;
            this.nmeaLines = nmeaLines;
            memory = new byte[IsSkytraq ? SectorCount * SectorSize : NmeaMemorySize];
            if (image.Length > memory.Length)
                throw new ArgumentException("The image is larger than the log memory");
            Array.Fill(memory, (byte)0xFF);
            image.CopyTo(memory, 0);
            memoryUsed = image.Length;
        }

        bool IsSkytraq { get { return type == "skytraq6"; } }

        public int EraseMilliseconds { get; set; } = 500;

        public uint LogFormat { get; private set; } = 0x0000003F;
        public bool IsLogging { get; private set; } = true;
        public string DeviceName { get; private set; } = "LOGGER";
        public int LogTimeInterval { get; private set; } = 5;
        public int LogDistanceInterval { get; private set; } = 0;
        public int LogSpeedInterval { get; private set; } = 0;
        /// <summary>1 overwrite when full, 2 stop when full (Skytraq: overwrite mode when 1).</summary>
        public int LogOverwrite { get; private set; } = 2;
        public int FixPeriod { get; private set; } = 1000;
        public int DgpsMode { get; private set; } = 0;
        public int SbasEnabled { get; private set; } = 0;
        public int DatumMode { get; private set; } = 0;
        /// <summary>The Skytraq baud rate codes 0 to 6.</summary>
        static readonly int[] BaudRates = { 4800, 9600, 19200, 38400, 57600, 115200, 230400 };
        /// <summary>The baud rate last set (Skytraq), 0 until set: answers go out at full speed.</summary>
        public int LineSpeed { get; private set; }
        public string MtkRelease { get; } = "AXN_1.0-B_1.3_C01";
        public string TeldeviaModel { get; } = "TSI-LOGGER";

        public byte[] Memory { get { lock (stateLock) { return (byte[])memory.Clone(); } } }

        public int MemoryUsed { get { lock (stateLock) { return memoryUsed; } } }

        /// <summary>Each sentence received as on the line, without CR LF (NMEA types).</summary>
        public IList<string> Received { get { lock (stateLock) { return received.ToArray(); } } }

        public IList<byte> ReceivedIds { get { lock (stateLock) { return receivedIds.ToArray(); } } }

        /// <summary>Opens the port and answers from a background thread until disposed.</summary>
        public void Start()
        {
            serialPort = new SerialPort(portPath, 115200);
            serialPort.Open();
            stream = serialPort.BaseStream;
            new Thread(ReadLoop) { IsBackground = true, Name = "LoggerDevice " + type }.Start();
        }

        public void Dispose()
        {
            stopped = true;
            serialPort?.Dispose();
        }

        void ReadLoop()
        {
            Action<byte> onByte = IsSkytraq ? OnSkytraqByte : OnNmeaByte;
            byte[] buffer = new byte[4096];
            try
            {
                int count;
                while (!stopped && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    if (!anyByteReceived && nmeaLines != null)
                        new Thread(SendNmeaLines) { IsBackground = true }.Start();
                    anyByteReceived = true;
                    for (int i = 0; i < count; i++)
                        onByte(buffer[i]);
                }
            }
            catch (Exception e) when (stopped || e is IOException || e is ObjectDisposedException)
            {
                // Disposed, or the other end of the line has gone.
            }
        }

        /// <summary>Sends the NMEA file's lines, one every 100 ms.</summary>
        void SendNmeaLines()
        {
            for (int i = 0; i < nmeaLines.Length && !stopped; i++)
            {
                string line = nmeaLines[i];
                Write(Encoding.Latin1.GetBytes(line.EndsWith("\n") ? line : line + "\r\n"));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// All writes go through here, one at a time. Once a line speed is set, the bytes leave at
        /// that speed, 10 bits a byte, in pieces of a tenth of a second, as on a real line.
        /// </summary>
        void Write(byte[] data)
        {
            lock (writeLock)
            {
                try
                {
                    int speed = LineSpeed;
                    int piece = speed == 0 ? data.Length : speed / 100;
                    for (int offset = 0; offset < data.Length && !stopped; offset += piece)
                    {
                        int count = Math.Min(piece, data.Length - offset);
                        stream.Write(data, offset, count);
                        if (speed != 0)
                            Thread.Sleep(count * 10000 / speed);
                    }
                }
                catch (Exception e) when (stopped || e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }
    }
}
