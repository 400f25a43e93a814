using System;


using LoggerLib.Cmds;
using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    public class MTKSetLogFormat :MacroCommand
    {
        readonly int LogFormat;
        public MTKSetLogFormat(int logFormat)
        {
            // When bit 0x2000 is clear, bits 0x4000, 0x8000 and 0x10000 are cleared too, e.g.
            // 0x1C001 becomes 0x1.
            if ((logFormat & 0x2000) == 0)
                logFormat &= ~0x1C000;
            LogFormat = logFormat;
            // The format is sent as eight uppercase hex digits, e.g. 0x3F becomes 0000003F.
            String nmea = String.Format("PMTK{0},{1},{2},{3:X8}", 182, 1, 2, logFormat);
            Add(new NMEACommand(nmea, true, false));
            Add(new MTKPropertyChangedCommand(MTKProperty.DATA_LOG_FORMAT));
        }

    }
}
