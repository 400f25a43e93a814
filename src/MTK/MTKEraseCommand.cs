using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to erase the device
    /// </summary>
    class MTKEraseCommand : DeviceCommand {
    }
}
