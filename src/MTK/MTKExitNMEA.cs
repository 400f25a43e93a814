using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Switches the logger's output from NMEA to binary.
    /// </summary>
    public class MTKExitNMEA : NMEACommand
    {
        public MTKExitNMEA()
            : base("PMTK253,1,0", true)
        {
        }
    }
}
