/*
 * Sends the model query with the command number padded to three digits, such as 5 becoming 005.
 * Any reply starting with the model-data prefix counts as its acknowledgement.
 */
namespace LoggerLib.TELDEVIA
{
    public class TELDEVIAGetModelID : TELDEVIAAbstractCommand
    {
        public TELDEVIAGetModelID()
        {
            NmeaString = string.Format("PTSI{0:000},{1}", TELDEVIAConstants.TELDEVIA_CMD_Q_MODEL, TELDEVIAConstants.TELDEVIA_CMD_Q_MODEL_PARAM);
        }

        public override bool IsAck(string NMEA)
        {
            return (NMEA != null && NMEA.StartsWith(string.Format("PTSI{0:000},", TELDEVIAConstants.TELDEVIA_CMD_DT_MODEL)));
        }
    }
}
