/*
 * Acts as a SerialConnection held in memory: Write appends to Written, Receive queues bytes and
 * raises the data-received event, and the library's read drains that queue. Each buffer is guarded
 * by its own lock on every access.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Text;

namespace LoggerLib.Tests
{
    /// <summary>
    /// A connection held in memory: what the library writes is kept in Written, and Receive
    /// hands bytes to the library as a port would.
    /// </summary>
    public class MemoryConnection : SerialConnection
    {
        private readonly Queue<byte> incoming = new Queue<byte>();
        private bool connected;

        public readonly List<byte> Written = new List<byte>();

        public string WrittenText
        {
            // Taking the same lock as Write gives a snapshot that no write is halfway through.
            get { lock (Written) { return Encoding.ASCII.GetString(Written.ToArray()); } }
        }

        public override void Connect() { connected = true; }

        public override void Close() { connected = false; }

        public override int BytesToRead
        {
            get { lock (incoming) { return incoming.Count; } }
        }

        public override bool IsConnected
        {
            get { return connected; }
        }

        public override void Write(byte[] b, int offset, int count)
        {
            lock (Written)
            {
                for (int i = offset; i < offset + count; i++)
                {
                    Written.Add(b[i]);
                }
            }
        }

        /// <summary>
        /// Never blocks: it copies what is queued, up to count, and returns how many bytes that
        /// was, 0 when the queue is empty.
        /// </summary>
        public override int read(byte[] b, int offset, int count)
        {
            lock (incoming)
            {
                int n = 0;
                while (n < count && incoming.Count > 0)
                {
                    b[offset + n++] = incoming.Dequeue();
                }
                return n;
            }
        }

        /// <summary>
        /// The bytes are queued before the event is raised, so a handler that reads on it finds
        /// them there.
        /// </summary>
        public void Receive(byte[] data)
        {
            lock (incoming)
            {
                foreach (byte b in data)
                {
                    incoming.Enqueue(b);
                }
            }
            // SerialDataReceivedEventArgs has no public constructor.
            SerialDataReceivedEventArgs e = (SerialDataReceivedEventArgs) Activator.CreateInstance(
                typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] {SerialData.Chars}, null);
            OnDataReceivedEvent(e);
        }

        public void Receive(string text)
        {
            // Encoding.ASCII turns each character above 0x7F into a question mark.
            Receive(Encoding.ASCII.GetBytes(text));
        }
    }
}
