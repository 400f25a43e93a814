/*
 * Exception types for NMEA decoding. Each subclass builds its Message from a fixed text with the
 * optional argument appended directly, with no separator between them.
 */
using System;

namespace LoggerLib.NMEA
{
    [Serializable]
    class NMEAException : LoggerException
    {
        public NMEAException()
        {
        }
    }

    [Serializable]
    class NMEAIncompleteException : NMEAException
    {
        public NMEAIncompleteException(string message = "")
        {
            Message = "Incomplete NMEA msg in stream" + message;
        }
        
    }

    [Serializable]
    class NMEAChecksumErrException : NMEAException
    {
        public NMEAChecksumErrException(string message = "")
        {
            Message = "Error in NMEA checksum" + message;
        }
    }

}
