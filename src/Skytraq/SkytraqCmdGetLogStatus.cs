namespace LoggerLib.Skytraq
{
    public class SkytraqCmdGetLogStatus : SkytraqBinCommand
    {
        public SkytraqCmdGetLogStatus()
        {
            // Command id 0x17. The logger acknowledges it and then sends its log status (0x94).
            cmd = 0x17;
        }
    }
}
