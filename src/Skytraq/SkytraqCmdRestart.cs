/*
 * Skytraq binary command whose cmd byte is set to 1 on construction.
 */
namespace LoggerLib.Skytraq
{
    public class SkytraqCmdRestart : SkytraqBinCommand
    {
        public SkytraqCmdRestart()
            : base()
        {
            cmd = 1;
        }
    }
}
