/*
 * A MemoryStream whose Close does nothing, so the stream stays usable after code that closes it
 * has finished. Stream.Dispose calls Close, which means using blocks and writers that dispose
 * their stream also leave its contents readable.
 */
using System.IO;

namespace LoggerLib.Common
{
    public class MemoryStreamAlwaysOpen : MemoryStream
    {
        public MemoryStreamAlwaysOpen() : base() { }
        public MemoryStreamAlwaysOpen(int capacity) : base(capacity) { }
        public MemoryStreamAlwaysOpen(byte[] buffer) : base(buffer) { }
        public MemoryStreamAlwaysOpen(byte[] buffer, bool writable) : base(buffer, writable) { }
        public MemoryStreamAlwaysOpen(byte[] buffer, int index, int count) : base(buffer, index, count) { }
        public MemoryStreamAlwaysOpen(byte[] buffer, int index, int count, bool writable) : base(buffer, index, count, writable) { }
        public MemoryStreamAlwaysOpen(byte[] buffer, int index, int count, bool writable, bool publiclyVisible) : base(buffer, index, count, writable, publiclyVisible) { }

        /// <summary>
        /// Empty on purpose: neither an explicit Close nor a Dispose, which routes through Close,
        /// releases the buffer or blocks further reads.
        /// </summary>
        public override void Close()
        {
        }
    }
}
