namespace LoggerLib.Skytraq
{
    public class SkytraqBinCommand
            : DeviceCommand
    {
        internal byte cmd;
        protected byte[] payload;

        /// <summary>
        /// Every Skytraq command is acknowledged, so it waits in the sent list until its ACK or
        /// NACK comes.
        /// </summary>
        public SkytraqBinCommand()
        {
            HasAck = true;
        }

        /// <summary>
        /// Rebuilt on every access from the current cmd and payload, so later payload changes show
        /// up in Message and ToString.
        /// </summary>
        private SkytraqTransportMessageModel TransportMessage
        {
            get { return new SkytraqTransportMessageModel(cmd, payload); }
        }

        protected byte[] Message
        {
            get { return TransportMessage.Message; }
        }

        /// <summary>
        /// When there is no open connection, the message is dropped without error.
        /// </summary>
        public override void execute(DeviceContext context)
        {
            if (context.sp.IsConnected)
            {
                context.sp.Write(Message);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", base.ToString(), TransportMessage);
        }
    }
}
