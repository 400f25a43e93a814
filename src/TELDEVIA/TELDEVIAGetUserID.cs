/*
 * Sends the user-id query as a PTSI sentence with a three-digit command number. Only a reply that
 * starts with that number followed by 3,ReadOK counts as its acknowledgement.
 */
namespace LoggerLib.TELDEVIA
{
    public class TELDEVIAGetUserID : TELDEVIAAbstractCommand
    {
        public TELDEVIAGetUserID()
        {
            NmeaString = string.Format("PTSI{0:000},{1}", TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR, TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR);
        }

        public override bool IsAck(string NMEA)
        {
            return (NMEA != null && NMEA.StartsWith(string.Format("PTSI{0:000},{1}", TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR, "3,ReadOK")));
        }
    }
}
