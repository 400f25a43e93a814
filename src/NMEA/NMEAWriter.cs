/*
 * Frames an NMEA sentence and writes it to a SerialConnection as '$', the body, '*', a two-digit
 * checksum and CRLF. When the connection is null or not connected, the sentence is only logged as
 * skipped.
 */
using System;
using System.Text;
using LoggerLib.Cmds;

namespace LoggerLib.NMEA
{
    public class NMEAWriter
    {
        const string EOL_BYTES = "\r\n";

        /// <summary>
        /// Send a NMEA packet - adding in the EOL suffix and the checksum
        /// </summary>
        /// <param name="packetNoCheckSum">the packet - WITHOUT checksum</param>
        public static void sendPacket(SerialConnection sc, string packetNoCheckSum)
        {
            bool isConnected = sc != null && sc.IsConnected;
            if (LoggerLibUtils.IsDebug)
            {
                LoggerLibUtils.debugInfo(
                    String.Format(">{0} {1}", packetNoCheckSum, isConnected), null);
            }
            // silently suppress commands if serial port is not open
            if (isConnected)
            {

                StringBuilder packetWithCheckSum = new StringBuilder(256);
                int i = packetNoCheckSum.Length;
                Byte check_sum = 0;
                // XOR of every character of the body, excluding '$' and '*', each truncated to its
                // low byte. The order does not matter: "AB" gives 0x41^0x42 = 0x03.
                while (--i >= 0)
                {
                    check_sum ^= (Byte)packetNoCheckSum[i];
                }

                try
                {
                    packetWithCheckSum.Append('$');
                    packetWithCheckSum.Append(packetNoCheckSum);
                    packetWithCheckSum.Append('*');
                    // Two uppercase hex digits, so 0x03 is written as "03".
                    packetWithCheckSum.Append(check_sum.ToString("X2"));
                    packetWithCheckSum.Append(EOL_BYTES);
                    sc.Write(packetWithCheckSum.ToString());
                }
                catch (Exception ex)
                {
                    // Write failures are logged and not rethrown, so the caller gets no signal.
                    LoggerLibUtils.debugInfo("sendPacket", ex);
                }
            }
            else
            {
                LoggerLibUtils.debugInfo("Not connected: skipped " + packetNoCheckSum, null);
            }
        }

        public static void sendPacket(DeviceContext context, string packetNoCheckSum)
        {
            sendPacket(context.sp, packetNoCheckSum);
        }
    }
}
