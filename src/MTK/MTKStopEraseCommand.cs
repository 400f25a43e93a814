using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to stop an ongoing MTK erase cycle
    /// </summary>
    class MTKStopEraseCommand : MTKStopWaitingForErase {
    }
}
