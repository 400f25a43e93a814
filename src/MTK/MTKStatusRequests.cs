namespace LoggerLib.MTK
{
    /// <summary>
    /// Requests the log status, the memory used and the number of records logged.
    /// </summary>
    public class MTKGetLoggerStatus : MTKMultiCommand
    {
        public MTKGetLoggerStatus()
            : base(new DeviceCommand[] {
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_STATUS),
                    new MTKRequestDataCommand(MTKProperty.DATA_MEM_USED),
                    new MTKRequestDataCommand(MTKProperty.DATA_MEM_PTS_LOGGED) }, false, false)
        {
        }
    }

    /// <summary>
    /// Requests the firmware release and the flash type.
    /// </summary>
    public class MTKGetInformation : MTKMultiCommand
    {
        public MTKGetInformation()
            : base(new DeviceCommand[] {
                    new MTKRequestDataCommand(MTKProperty.DATA_MTK_RELEASE),
                    new MTKRequestDataCommand(MTKProperty.DATA_FLASH_TYPE) }, false, false)
        {
        }
    }

    /// <summary>
    /// Requests the log format and the interval and overwrite settings.
    /// </summary>
    public class MTKGetPreferences : MTKMultiCommand
    {
        public MTKGetPreferences()
            : base(new DeviceCommand[] {
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_FORMAT),
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_TIME_INTERVAL),
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_DISTANCE_INTERVAL),
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_SPEED_INTERVAL),
                    new MTKRequestDataCommand(MTKProperty.DATA_LOG_OVERWRITE_STATUS) }, false, false)
        {
        }
    }

    /// <summary>
    /// Requests the fix period, DGPS, SBAS, NMEA output periods and datum.
    /// </summary>
    public class MTKGetGPSConfig : MTKMultiCommand
    {
        public MTKGetGPSConfig()
            : base(new DeviceCommand[] {
                    new MTKRequestDataCommand(MTKProperty.DATA_FIX_PERIOD),
                    new MTKRequestDataCommand(MTKProperty.DATA_DGPS_MODE),
                    new MTKRequestDataCommand(MTKProperty.DATA_SBAS_STATUS),
                    new MTKRequestDataCommand(MTKProperty.DATA_NMEA_OUTPUT_PERIOD),
                    new MTKRequestDataCommand(MTKProperty.DATA_DATUM_MODE) }, false, false)
        {
        }
    }
}
