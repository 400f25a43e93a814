using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to erase the device
    /// </summary>
    class MTKEraseCommand : DeviceCommand {

        /// <summary>
        /// The erase takes a while: the model clears IsEraseOngoing when PMTK001,182,6 comes, or
        /// when IsStopErase is set.
        /// </summary>
        public override void execute(DeviceContext context) {
            MTKModel model = (MTKModel) context.deviceModel;
            model.IsStopErase = false;
            model.IsLogOrEraseOngoing = true;
            model.IsEraseOngoing = true;
            NMEAWriter.sendPacket(context, "PMTK182,6,1");
        }
    }
}
