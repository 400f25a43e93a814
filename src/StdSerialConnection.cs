/*
 * Serial transport for SerialConnection built on System.IO.Ports.SerialPort. Connect creates the
 * port at the current Speed and opens it, and the port raises DataReceived, which is forwarded
 * through OnDataReceivedEvent. Writes and reads go straight to the port, with optional ASCII debug
 * traces. Changing Port while connected closes and reconnects.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace LoggerLib
{
    public class StdSerialConnection : SerialConnection
    {
        private string _serialPortPath;
        private SerialPort sp;

        public StdSerialConnection(string serialPortPath)
        {
            _serialPortPath = serialPortPath;
        }
        public override void Connect()
        {
            // A new SerialPort is built on every Connect, so settings changed while disconnected
            // take effect here.
            sp = new SerialPort(_serialPortPath, this.Speed);

            sp.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);

            // Reads and writes that wait longer than one second throw TimeoutException from
            // SerialPort.
            sp.ReadBufferSize = 64*1024; // 64K
            sp.WriteTimeout = 1000;
            sp.ReadTimeout = 1000;
            try
            {
                sp.Open();
            }
            catch (UnauthorizedAccessException e)
            {
                // Access denied on open is reported as the port being in use, with the original
                // exception kept as the inner one.
                throw new LoggerException(LoggerLibUtils.l(Properties.Resources.MSG_EX_LOGGERLIB_IN_USE), e);
            }
        }

        public string Port
        {
            get { return _serialPortPath; }
            // Reopening happens only if the old port was open. Setting the same path while
            // connected still closes and reopens it.
            set
            {
                bool reopen = IsConnected;
                if (reopen)
                    Close();
                _serialPortPath = value;
                if (reopen)
                    Connect();
            }
        }

        public override void Close()
        {
            if (sp != null)
            {
                try
                {
                    // Removing a new delegate instance works because delegates compare equal by
                    // target and method.
                    sp.DataReceived -= new SerialDataReceivedEventHandler(DataReceivedHandler);
                    sp.Close();
                }
                catch (Exception ) { }
                // Runs even if closing threw, and sp is cleared so IsConnected and BytesToRead
                // then report false and 0.
                sp.Dispose();
                sp = null;
            }
        }

        public override int Speed
        {
            get { return base.Speed; }
            // Updates an open port immediately; otherwise the value is used by the next Connect.
            set { base.Speed = value; if (sp != null) { sp.BaudRate = value; } }
        }

        public override int BytesToRead
        {
            get { return ((sp != null) ? sp.BytesToRead : 0); }
        }

        public override bool IsConnected
        {
            get { return ((sp != null) && sp.IsOpen); }
        }

        public override void Write(byte[] b, int offset, int count)
        {
            if (SerialConnection.IsDebug)
            {
                try
                {
                    LoggerLibUtils.DebugMessage("Serial Write:" + Encoding.ASCII.GetString(b, offset, count),
                        DebugMessageType.SERIAL_WRITE, 0);
                }
                catch(Exception) { ; }
            }
            if (sp != null)
                sp.Write(b, offset, count);
        }

        /// <summary>
        /// Requires a connected port, since sp is used without a null check. Returns the number of
        /// bytes actually read, which may be fewer than count.
        /// </summary>
        public override int read(byte[] b, int offset, int count)
        {
            int rcount = sp.Read(b, offset, count);
            if (SerialConnection.IsDebug && rcount > 0)
            {
                try
                {
                    LoggerLibUtils.DebugMessage("Serial Rcvd:" + Encoding.ASCII.GetString(b, offset, rcount),
                        DebugMessageType.SERIAL_READ, 0);
                }
                catch (Exception) { ; }
            }
            return rcount;
        }

        private void DataReceivedHandler(
        object sender,
        SerialDataReceivedEventArgs e)
        {
            OnDataReceivedEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && sp!=null)
            {
                // Free other state (managed objects).
                if (sp.IsOpen) sp.Close();
                sp.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
