/*
 * Maps three device type strings to their concrete device context classes, and reports whether a
 * type is one of those three. GetInstance and CanHandle test the same three constants, so a type
 * that passes CanHandle never reaches the exception in GetInstance.
 */
using LoggerLib.MTK;
using LoggerLib.Skytraq;
using LoggerLib.TELDEVIA;

namespace LoggerLib {

    public class DefaultDeviceContextFactory : DeviceContextFactoryInterface {

        public DeviceContext GetInstance(string deviceType, string deviceReference) {
            if (DeviceContext.DEVICE_TYPE_SKYTRAQ_VENUS6.Equals(deviceType)) {
                return new SkytraqVenus6DeviceContext(deviceType, deviceReference);
            } else if (DeviceContext.DEVICE_TYPE_TRANSYSTEM.Equals(deviceType)) {
                return new MTKDeviceContext(deviceType, deviceReference);
            } else if (DeviceContext.DEVICE_TYPE_TELDEVIA.Equals(deviceType)) {
                return new TELDEVIADeviceContext(deviceType, deviceReference);
            } else {
                // Any other type string ends here, including null, because Equals on a constant
                // returns false for a null argument rather than throwing.
                throw new LoggerException() {Message = string.Format("Device payloadType '{0}' unknown", deviceType)};
            }
        }

        public bool CanHandle(string deviceType) {
            return DeviceContext.DEVICE_TYPE_SKYTRAQ_VENUS6.Equals(deviceType) || DeviceContext.DEVICE_TYPE_TRANSYSTEM.Equals(deviceType) || DeviceContext.DEVICE_TYPE_TELDEVIA.Equals(deviceType);
        }
    }
}
