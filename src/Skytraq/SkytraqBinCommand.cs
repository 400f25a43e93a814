namespace LoggerLib.Skytraq
{
    public class SkytraqBinCommand
            : DeviceCommand
    {
        internal byte cmd;
        protected byte[] payload;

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
