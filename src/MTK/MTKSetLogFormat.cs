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
            // Without the SID bit, the ELE, AZI and SNR bits are cleared too, e.g. 0x1C001 becomes
            // 0x1.
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_SID) == 0)
                logFormat &= ~(int)(LoggerConstants.LOCOSYS_LOG_ELE | LoggerConstants.LOCOSYS_LOG_AZI | LoggerConstants.LOCOSYS_LOG_SNR);
            LogFormat = logFormat;
            // The format is sent as eight uppercase hex digits, e.g. 0x3F becomes 0000003F.
            String nmea = String.Format("PMTK{0},{1},{2},{3:X8}", 182, 1, 2, logFormat);
            Add(new NMEACommand(nmea, true, false));
            Add(new MTKPropertyChangedCommand(MTKProperty.DATA_LOG_FORMAT));
        }

    }
}
