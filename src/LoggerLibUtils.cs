using System;
using System.Globalization;

namespace LoggerLib
{
    /// <summary>
    /// Helpers shared by the whole library: text lookup, debug output and conversions.
    /// </summary>
    public static class LoggerLibUtils
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// When set, debug text is written to standard error.
        /// </summary>
        public static bool IsDebug { get; set; }

        public static int DebugLevel { get; set; }

        /// <summary>
        /// The place where user text is translated; it is returned as it is.
        /// </summary>
        public static string l(string text)
        {
            return text;
        }

        public static void debugInfo(string text, Exception e = null)
        {
            if (IsDebug)
            {
                Console.Error.WriteLine(e == null ? text : text + ": " + e);
            }
        }

        public static void DebugMessage(string text, DebugMessageType type, int level)
        {
            if (IsDebug)
            {
                Console.Error.WriteLine("{0}: {1}", type, text);
            }
        }

        /// <summary>
        /// Fills buffer from pairs of hex digits and returns the number of digits used, so the
        /// byte count is the result divided by 2. It stops at the first non-hex digit or when
        /// buffer is full. Example: "0A1B" puts 0x0A and 0x1B in buffer and gives 4.
        /// </summary>
        public static int hexStringToBytes(string hex, byte[] buffer)
        {
            int used = 0;
            byte value;
            while (used + 1 < hex.Length && used / 2 < buffer.Length
                   && byte.TryParse(hex.Substring(used, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                buffer[used / 2] = value;
                used += 2;
            }
            return used;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC. A local time is converted to UTC first; any other
        /// time is taken as UTC.
        /// </summary>
        public static int GetSecondsSinceEpoch19700101(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
            {
                time = time.ToUniversalTime();
            }
            return (int) Math.Floor((time - Epoch).TotalSeconds);
        }
    }
}
