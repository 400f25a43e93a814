using System;
using System.IO.Ports;
using System.Text;

namespace LoggerLib
{
    /// <summary>
    /// A byte link to a logger. DeviceContext reads and writes through it, and decodes whenever
    /// DataReceived is raised.
    /// </summary>
    public abstract class SerialConnection : IDisposable
    {
        /// <summary>
        /// When set, connections trace what they write and read.
        /// </summary>
        public static bool IsDebug { get; set; }

        private int speed = 115200;

        /// <summary>
        /// Baud rate used by Connect.
        /// </summary>
        public virtual int Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public abstract void Connect();

        public abstract void Close();

        public abstract int BytesToRead { get; }

        public abstract bool IsConnected { get; }

        public abstract void Write(byte[] b, int offset, int count);

        public abstract int read(byte[] b, int offset, int count);

        public void Write(byte[] b)
        {
            Write(b, 0, b.Length);
        }

        /// <summary>
        /// The text is sent as ASCII.
        /// </summary>
        public void Write(string s)
        {
            Write(Encoding.ASCII.GetBytes(s));
        }

        public event SerialDataReceivedEventHandler DataReceived;

        protected void OnDataReceivedEvent(SerialDataReceivedEventArgs e)
        {
            SerialDataReceivedEventHandler handler = DataReceived;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
