using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Makes the logger log a point now.
    /// </summary>
    public class MTKLogImmediateCommand : NMEACommand
    {
        public MTKLogImmediateCommand(int value)
            : base("PMTK186," + value, true)
        {
        }
    }
}
