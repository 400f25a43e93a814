/*
 * Builds an MTK context by attaching an MTK model, controller and log download handler to the base
 * context after its timer has started.
 */
using System.IO.Ports;

namespace LoggerLib.MTK
{
    public class MTKDeviceContext
            : DeviceContext
    {
        public MTKDeviceContext(string deviceType, string deviceReference)
                : base(deviceType, deviceReference)
        {
            deviceModel = new MTKModel(this);
            deviceController = new MTKController(this);
            ((MTKModel) deviceModel).setLogHandler(new MTKLogDownloadHandler(this));
        }
    }
}
