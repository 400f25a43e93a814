using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Reads size bytes of log memory from address start. The data come back in PMTK182,8
    /// sentences, and PMTK001,182,7 answers the command.
    /// </summary>
    public class MTKReadLogCommand : NMEACommand
    {
        public MTKReadLogCommand(int start, int size, bool isImmediate)
            : base(string.Format("PMTK182,7,{0:X8},{1:X8}", start, size), true, isImmediate)
        {
        }
    }
}
