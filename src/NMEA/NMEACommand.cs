namespace LoggerLib.NMEA
{
    /// <summary>
    /// One NMEA sentence, given without '$', checksum and line end, which NMEAWriter adds.
    /// </summary>
    public class NMEACommand : DeviceCommand
    {
        public string NmeaString { get; private set; }

        public NMEACommand(string nmea, bool hasAck, bool isImmediate = false)
        {
            NmeaString = nmea;
            HasAck = hasAck;
            IsImmediate = isImmediate;
        }

        public override void execute(DeviceContext context)
        {
            NMEAWriter.sendPacket(context, NmeaString);
        }

        public override string ToString()
        {
            return NmeaString;
        }
    }
}
