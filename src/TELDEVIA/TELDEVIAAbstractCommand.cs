using LoggerLib.NMEA;

namespace LoggerLib.TELDEVIA
{
    /// <summary>
    /// A TELDEVIA PTSI sentence that waits for its answer; each command judges its reply with
    /// IsAck.
    /// </summary>
    public abstract class TELDEVIAAbstractCommand : DeviceCommand
    {
        public string NmeaString { get; protected set; }

        protected TELDEVIAAbstractCommand()
        {
            HasAck = true;
        }

        /// <summary>
        /// True when the reply, given as its fields joined by commas, answers this command.
        /// </summary>
        public abstract bool IsAck(string NMEA);

        public override void execute(DeviceContext context)
        {
            NMEAWriter.sendPacket(context, NmeaString);
        }
    }
}
