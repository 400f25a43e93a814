/*
 * Collects the logger's complete status by queuing six commands through the context in a fixed
 * order: logger status, information, preferences, GPS configuration, user id, and finally an
 * acknowledged fix-control query. The user id query is given one of two firmware constants,
 * depending on whether the context reports a static hardware model.
 */
namespace LoggerLib.MTK
{
    /// <summary>
    /// Retreives all the device status information and broadcast it
    /// </summary>
    public class MTKGetFullStatus : DeviceCommand
    {
        public MTKGetFullStatus()
        {
        }
        public override void execute(DeviceContext context)
        {
            DeviceCommand _getLoggerStatus = new MTKGetLoggerStatus();
            DeviceCommand _getLoggerInfo = new MTKGetInformation();
            DeviceCommand _getLoggerPreferences = new MTKGetPreferences();
            DeviceCommand _getGpsConfiguration = new MTKGetGPSConfig();
            DeviceCommand _getUserInfo = new MTKGetUserId(1, ((context.LoggerInfo.IsStaticHardwareModel)? MTKConstants.FIRMWARE_GSD4e : MTKConstants.FIRMWARE_MTK));
            DeviceCommand bc = new MTKAckCommand(MTKConstants.PMTK_DT_FIX_CTL, true);

            context.execute(_getLoggerStatus);
            context.execute(_getLoggerInfo);
            context.execute(_getLoggerPreferences);
            context.execute(_getGpsConfiguration);
            context.execute(_getUserInfo);
            context.execute(bc);
        }
    }
}
