using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Asks for the device name; MTKModel reads the HOLUX241,3,name reply.
    /// </summary>
    public class MTKGetUserId : NMEACommand
    {
        public MTKGetUserId(int index, int firmware)
            : base("HOLUX241,3," + index + "," + firmware, false)
        {
        }
    }
}
