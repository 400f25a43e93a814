using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to retrieve the first log block
    /// </summary>
    class MTKGetDataInitialLog : MTKReadLogCommand {

        /// <summary>
        /// Reads 2 bytes at address 6, the same logging offset used for the last block.
        /// </summary>
        public MTKGetDataInitialLog() : base(6, 2, false) {
        }

    }
}
