namespace LoggerLib.TELDEVIA
{
    public class TELDEVIASetUserID : TELDEVIAAbstractCommand
    {
        public TELDEVIASetUserID(string name)
        {
            NmeaString = string.Format("PTSI{0:000},{1},{2}", TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR, TELDEVIAConstants.TELDEVIA_CMD_OPT_WRITE, name);
        }

        public override bool IsAck(string NMEA)
        {
            return (NMEA != null && NMEA.StartsWith(string.Format("PTSI{0:000},{1}", TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR, "3,WriteOK")));
        }
    }
}
