using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// A query is sent as PMTK(code-100) and answered by PMTKcode. Otherwise PMTKcode is sent with
    /// the parameters given and answered by PMTK001,code.
    /// </summary>
    public class MTKAckCommand : NMEACommand
    {
        public MTKAckCommand(int code, bool isQuery, string p1 = null, string p2 = null)
            : base(isQuery ? "PMTK" + (code - 100) : "PMTK" + code + (p1 != null ? "," + p1 : "") + (p2 != null ? "," + p2 : ""), true)
        {
        }
    }
}
