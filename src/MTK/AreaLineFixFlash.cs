namespace LoggerLib.MTK
{
    /// <summary>
    /// Area Buffered mode data version and line Buffered mode data version
    /// need to be increased if size of structure is changed. Fixed in firmware versions 1.8.5+
    /// </summary>
    class AreaLineFixFlash : DeviceCommand
    {
        public AreaLineFixFlash() { }

        public override void execute(DeviceContext context)
        {
            DeviceCommand tcmd = new MTKExitNMEA();
            DeviceCommand ack = new MTKAckCommand(MTKConstants.PMTK_CMD_AREALINEFIXFLASH, false, null, null);

            // Leaves NMEA mode first, then sends the fix command and waits for its
            // acknowledgement, both bundled as one multi-command.
            DeviceCommand bc = new MTKMultiCommand(new DeviceCommand[2] { tcmd, ack }, true, false);

            context.execute(bc);
        }
    }
}
