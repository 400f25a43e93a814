/*
 * Holds one block of raw bytes in its public data field.
 */
namespace LoggerLib.Skytraq
{
    public class SkytraqLogBlock
    {
        public byte[] data;
    }
}
