using System;
using System.Collections.Generic;

namespace LoggerLib.NMEA
{
    /// <summary>
    /// A simple class to represent a NMEA packet. 
    /// It is simply a series of strings as per message.
    /// </summary>
    public class NMEAData : List<string>
    {
        /// <summary>
        /// Joins fields with commas, with no leading '$' and no checksum.
        /// </summary>
        public override string ToString()
        {
            return String.Join(",", this);
        }
    }
}
