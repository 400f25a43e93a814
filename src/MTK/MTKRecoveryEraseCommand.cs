using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to erase after a "data in use" recipient
    /// </summary>
    class MTKRecoveryEraseCommand : MTKEraseCommand {
    }
}
