using System;
using LoggerLib.Common;

namespace LoggerLib
{
    public abstract class GPSLogConverterInterface
    {
        /// <summary>
        /// Only derived converters can set this value.
        /// </summary>
        public HeightReference heightReference{get;protected set;}
        
        /// <summary>
        /// Setting this only asks for a stop; it takes effect only if a converter checks the flag
        /// while working.
        /// </summary>
        protected bool IsStopRequested;
        public virtual void StopConversion()
        {
            this.IsStopRequested = true;
        }

        public int Type { get; protected set; }

        public int LoggerType { get; set; }


        protected GPSLogConverterInterface() { }

        public abstract void parseFile(Object file, GPSFileConverterInterface gpsFile);
        public abstract void toGPSFile(System.IO.Stream mFile, GPSFileConverterInterface gpsFile);
    }
}
