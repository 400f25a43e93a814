/*
 * Builds the Skytraq binary command that sets logging thresholds. Six 32-bit limits are packed
 * big-endian into a 26-byte payload, followed by a log-enable byte. Framing and sending are done
 * by the base command.
 */
namespace LoggerLib.Skytraq
{
    public class SkytraqCmdSetLogConditions
            : SkytraqBinCommand
    {
        public SkytraqCmdSetLogConditions(uint maxTimeSeconds, uint minTimeSeconds, uint maxDistanceMeter,
                                          uint minDistanceMeter,
                                          uint maxSpeedKmh, uint minSpeedKmh, bool isDataLogEnable)
        {
            cmd = 0x18; //  MID_LogSetLogConditions;
            // Six limits of 4 bytes fill indexes 0 to 23 and the flag goes at 24; index 25 is
            // never written and stays 0.
            payload = new byte[26];
            int i = 0;
            // Most significant byte first; for example, maxTimeSeconds 3600 (0x00000E10) becomes
            // 00 00 0E 10.
            payload[i++] = (byte) ((maxTimeSeconds & 0xff000000) >> 24);
            payload[i++] = (byte) ((maxTimeSeconds & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((maxTimeSeconds & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((maxTimeSeconds & 0x000000ff));
            payload[i++] = (byte) ((minTimeSeconds & 0xff000000) >> 24);
            payload[i++] = (byte) ((minTimeSeconds & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((minTimeSeconds & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((minTimeSeconds & 0x000000ff));
            payload[i++] = (byte) ((maxDistanceMeter & 0xff000000) >> 24);
            payload[i++] = (byte) ((maxDistanceMeter & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((maxDistanceMeter & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((maxDistanceMeter & 0x000000ff));
            payload[i++] = (byte) ((minDistanceMeter & 0xff000000) >> 24);
            payload[i++] = (byte) ((minDistanceMeter & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((minDistanceMeter & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((minDistanceMeter & 0x000000ff));
            payload[i++] = (byte) ((maxSpeedKmh & 0xff000000) >> 24);
            payload[i++] = (byte) ((maxSpeedKmh & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((maxSpeedKmh & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((maxSpeedKmh & 0x000000ff));
            payload[i++] = (byte) ((minSpeedKmh & 0xff000000) >> 24);
            payload[i++] = (byte) ((minSpeedKmh & 0x00ff0000) >> 16);
            payload[i++] = (byte) ((minSpeedKmh & 0x0000ff00) >> 8);
            payload[i++] = (byte) ((minSpeedKmh & 0x000000ff));
            payload[i] = (byte) ((isDataLogEnable) ? 0x01 : 0x00);
        }
    }
}
