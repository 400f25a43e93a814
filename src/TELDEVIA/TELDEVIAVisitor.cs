using LoggerLib.Cmds;
using LoggerLib.NMEA;

namespace LoggerLib.TELDEVIA {

    class TELDEVIAVisitor : CmdVisitor {

        private string reply;

        public TELDEVIAVisitor(string reply) {
            this.reply = reply;
        }

        /// <summary>
        /// TELDEVIA commands judge the reply themselves. An NMEA command matches when its sentence
        /// begins with the reply. Any other command is never acknowledged.
        /// </summary>
        public bool IsAcknowledgeOf(DeviceCommand cmd) {
            if (cmd is TELDEVIAAbstractCommand) {
                return (cmd as TELDEVIAAbstractCommand).IsAck(reply);
            } else if (cmd is NMEACommand) {
                return (cmd as NMEACommand).NmeaString.StartsWith(reply);
            }
            return false;
        }
    }
}
