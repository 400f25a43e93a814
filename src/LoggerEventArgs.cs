using System;

namespace LoggerLib
{
    /// <summary>
    /// A logger event: its type and, for some types, an argument such as the exception.
    /// </summary>
    public class LoggerEventArgs : EventArgs
    {
        public GpsEvent type;
        public object arg;
    }

    /// <summary>
    /// One packet decoded by the link decoder state.
    /// </summary>
    public class RcvdDataPacketEventArgs : EventArgs
    {
        public object Packet { get; set; }
    }

    /// <summary>
    /// Progress of a command or conversion between min and max.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int Min { get; private set; }
        public int Max { get; private set; }
        public int Current { get; private set; }

        public ProgressEventArgs(int min, int max, int current)
        {
            Min = min;
            Max = max;
            Current = current;
        }
    }
}
