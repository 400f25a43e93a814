namespace LoggerLib.Skytraq
{
    public class SkytraqCmdGetLogSector : SkytraqBinCommand
    {
        /// <summary>
        /// Reads the sectors from start up to, not including, end. The body is the start sector
        /// and the sector count, both big-endian.
        /// </summary>
        public SkytraqCmdGetLogSector(ushort start, ushort end)
        {
            cmd = 0x1D;
            int count = end - start;
            payload = new byte[] {(byte) (start >> 8), (byte) start, (byte) (count >> 8), (byte) count};
        }
    }
}
