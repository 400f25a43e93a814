/*
 * Skytraq binary command whose cmd byte is set to 0x2D on construction.
 */
namespace LoggerLib.Skytraq
{
    public class SkytraqCmdQueryDatum : SkytraqBinCommand
    {
        public SkytraqCmdQueryDatum() : base()
        {
            cmd = 0x2D;
        }
    }
}
