using LoggerLib.NMEA;

namespace LoggerLib.MTK {
    /// <summary>
    /// Command to retrieve the last log block
    /// </summary>
    class MTKGetDataLastLogBlockCommand : DeviceCommand {

        public override void execute(DeviceContext context) {

            // Subtraction binds before &, so this is the 64 KiB-aligned start of the block holding
            // the last byte. For MemSize 0x200000: 0x1FFFFF & 0x7FFF0000 = 0x1F0000, so 4 bytes
            // are read at 0x1F0006.
            MTKReadLogCommand cmd = new MTKReadLogCommand((((MTKModel) context.deviceModel).MemSize - 1 & 0x7fff0000) /* up to previous meg boundary (base addr) */ + 6 /* logging offset */, 4, false);
            cmd.execute(context);
        }
    }
}
