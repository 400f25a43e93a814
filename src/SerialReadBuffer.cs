using System;

namespace LoggerLib
{
    /// <summary>
    /// Hands the bytes read from the context's connection to the link decoder one at a time.
    /// </summary>
    public class SerialReadBuffer
    {
        private readonly DeviceContext context;
        private readonly byte[] buffer = new byte[4096];
        private int count;
        private int position;

        public SerialReadBuffer(DeviceContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Once the buffered bytes are used up, this refills the buffer from the connection when
        /// it has bytes to read, so it is empty only when the connection has nothing more.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (position >= count)
                {
                    position = 0;
                    count = 0;
                    SerialConnection sp = context.sp;
                    try
                    {
                        if (sp != null && sp.IsConnected && sp.BytesToRead > 0)
                        {
                            count = sp.read(buffer, 0, Math.Min(buffer.Length, sp.BytesToRead));
                        }
                    }
                    catch (Exception e)
                    {
                        LoggerLibUtils.debugInfo("SerialReadBuffer", e);
                    }
                }
                return position >= count;
            }
        }

        public byte getReadBufferByte()
        {
            return buffer[position++];
        }
    }
}
