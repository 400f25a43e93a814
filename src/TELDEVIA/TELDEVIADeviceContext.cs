using LoggerLib.MTK;

namespace LoggerLib.TELDEVIA
{
    public class TELDEVIADeviceContext
            : DeviceContext
    {
        /// <summary>
        /// As MTKDeviceContext, with the TELDEVIA model and controller.
        /// </summary>
        public TELDEVIADeviceContext(string deviceType, string deviceReference)
                : base(deviceType, deviceReference)
        {
            deviceModel = new TELDEVIAModel(this);
            deviceController = new TELDEVIAController(this);
            ((MTKModel) deviceModel).setLogHandler(new MTKLogDownloadHandler(this));
        }
    }
}
