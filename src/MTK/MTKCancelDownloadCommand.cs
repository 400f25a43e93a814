using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to cancel the ongoing log download
    /// </summary>
    class MTKCancelDownloadCommand : DeviceCommand {

        public override void execute(DeviceContext context) {
            ((MTKModel) context.deviceModel).mtkLogHandler.cancelGetLog();
        }
    }
}
