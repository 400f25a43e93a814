/*
 * Bit flags of a log format value, one per field: twenty distinct powers of two from 0x1 to
 * 0x80000, combined with OR and tested with AND.
 */
namespace LoggerLib
{
    /// <summary>
    /// Log format bits, the layout the MTK log format setting uses.
    /// </summary>
    public static class LoggerConstants
    {
        /// <summary>
        /// MTKModel parses the log-format reply as hex, so these bits test its int directly: UTC,
        /// latitude and longitude give 0x1 | 0x4 | 0x8 = 0xD.
        /// </summary>
        public const uint LOCOSYS_LOG_UTC = 0x1;
        public const uint LOCOSYS_LOG_VALID = 0x2;
        public const uint LOCOSYS_LOG_LATITUDE = 0x4;
        public const uint LOCOSYS_LOG_LONGITUDE = 0x8;
        public const uint LOCOSYS_LOG_HEIGHT = 0x10;
        public const uint LOCOSYS_LOG_SPEED = 0x20;
        public const uint LOCOSYS_LOG_HEADING = 0x40;
        public const uint LOCOSYS_LOG_DSTA = 0x80;
        public const uint LOCOSYS_LOG_DAGE = 0x100;
        public const uint LOCOSYS_LOG_PDOP = 0x200;
        public const uint LOCOSYS_LOG_HDOP = 0x400;
        public const uint LOCOSYS_LOG_VDOP = 0x800;
        public const uint LOCOSYS_LOG_NSAT = 0x1000;
        public const uint LOCOSYS_LOG_SID = 0x2000;
        public const uint LOCOSYS_LOG_ELE = 0x4000;
        public const uint LOCOSYS_LOG_AZI = 0x8000;
        public const uint LOCOSYS_LOG_SNR = 0x10000;
        public const uint LOCOSYS_LOG_RCR = 0x20000;
        public const uint LOCOSYS_LOG_MILLISECOND = 0x40000;
        public const uint LOCOSYS_LOG_DISTANCE = 0x80000;
    }
}
