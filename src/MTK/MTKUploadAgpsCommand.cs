namespace LoggerLib.MTK
{
    /// <summary>
    /// Sends AGPS data to the logger as they are.
    /// </summary>
    public class MTKUploadAgpsCommand : DeviceCommand
    {
        private readonly byte[] agpsData;

        public MTKUploadAgpsCommand(byte[] agpsData)
        {
            this.agpsData = agpsData;
        }

        public override void execute(DeviceContext context)
        {
            if (context.sp != null && context.sp.IsConnected)
            {
                context.sp.Write(agpsData);
            }
        }
    }
}
