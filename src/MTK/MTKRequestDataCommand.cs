using LoggerLib.NMEA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Asks the logger for one property. The reply is read by MTKModel, so nothing waits for an
    /// acknowledgement. A property without a query sends nothing.
    /// </summary>
    public class MTKRequestDataCommand : DeviceCommand
    {
        protected readonly MTKProperty property;

        public MTKRequestDataCommand(MTKProperty property)
        {
            this.property = property;
        }

        public override void execute(DeviceContext context)
        {
            if (property == MTKProperty.DATA_DEVICE_NAME)
            {
                new MTKGetUserId(1, MTKConstants.FIRMWARE_MTK).execute(context);
                return;
            }
            string query = getQuery(property);
            if (query != null)
            {
                NMEAWriter.sendPacket(context, query);
            }
        }

        /// <summary>
        /// Log parameters are read with PMTK182,2,n; the GPS settings with PMTK4xx.
        /// </summary>
        private static string getQuery(MTKProperty property)
        {
            switch (property)
            {
                case MTKProperty.DATA_LOG_FORMAT:
                    return "PMTK182,2,2";
                case MTKProperty.DATA_LOG_TIME_INTERVAL:
                    return "PMTK182,2,3";
                case MTKProperty.DATA_LOG_DISTANCE_INTERVAL:
                    return "PMTK182,2,4";
                case MTKProperty.DATA_LOG_SPEED_INTERVAL:
                    return "PMTK182,2,5";
                case MTKProperty.DATA_LOG_OVERWRITE_STATUS:
                    return "PMTK182,2,6";
                case MTKProperty.DATA_LOG_STATUS:
                    return "PMTK182,2,7";
                case MTKProperty.DATA_MEM_USED:
                    return "PMTK182,2,8";
                case MTKProperty.DATA_FLASH_TYPE:
                    return "PMTK182,2,9";
                case MTKProperty.DATA_MEM_PTS_LOGGED:
                    return "PMTK182,2,10";
                case MTKProperty.DATA_FIX_PERIOD:
                    return "PMTK400";
                case MTKProperty.DATA_DGPS_MODE:
                    return "PMTK401";
                case MTKProperty.DATA_SBAS_STATUS:
                    return "PMTK413";
                case MTKProperty.DATA_NMEA_OUTPUT_PERIOD:
                    return "PMTK414";
                case MTKProperty.DATA_DATUM_MODE:
                    return "PMTK430";
                case MTKProperty.DATA_MTK_RELEASE:
                    return "PMTK605";
                case MTKProperty.DATA_AGPS_STORED_RANGE:
                    return "PMTK607";
                default:
                    return null;
            }
        }
    }
}
