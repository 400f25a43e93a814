// Stand-in for a GPS logger, used because no logger is attached: the binary frames of the
// Skytraq Venus 6 ("skytraq6") logger.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;

namespace LoggerDevice
{
    public partial class StandInLogger
    {
        readonly List<byte> frame = new List<byte>();
        // max time, min time, max distance, min distance, max speed, min speed
        readonly uint[] logConditions = { 3600, 5, 0, 0, 0, 0 };

        /// <summary>The six Skytraq log conditions, in the order of the 0x18 and 0x94 bodies.</summary>
        public uint[] LogConditions { get { lock (stateLock) { return (uint[])logConditions.Clone(); } } }

        static byte Xor(byte[] data, int offset, int count)
        {
            byte sum = 0;
            for (int i = offset; i < offset + count; i++)
                sum ^= data[i];
            return sum;
        }

        /// <summary>Collects A0 A1, length, payload, checksum, 0D 0A; a bad frame is ignored.</summary>
        void OnSkytraqByte(byte b)
        {
            frame.Add(b);
            if ((frame.Count == 1 && b != 0xA0) || (frame.Count == 2 && b != 0xA1))
            {
                frame.Clear();
                if (b == 0xA0)
                    frame.Add(b);
                return;
            }
            if (frame.Count < 4 || frame.Count < (frame[2] << 8 | frame[3]) + 7)
                return;
            byte[] f = frame.ToArray();
            frame.Clear();
            int length = f.Length - 7;
            if (length > 0 && Xor(f, 4, length) == f[4 + length] && f[5 + length] == 0x0D && f[6 + length] == 0x0A)
                OnFrame(f[4], f.AsSpan(5, length - 1).ToArray());
        }

        void OnFrame(byte id, byte[] body)
        {
            lock (stateLock)
                receivedIds.Add(id);
            try
            {
                switch (id)
                {
                    case 0x01: case 0x2D: break;
                    case 0x05: LineSpeed = BaudRates[body[1]]; break;
                    case 0x18:
                        lock (stateLock)
                        {
                            for (int i = 0; i < logConditions.Length; i++)
                                logConditions[i] = BinaryPrimitives.ReadUInt32BigEndian(body.AsSpan(4 * i));
                            IsLogging = body[24] != 0;
                        }
                        break;
                    case 0x17:
                        SendFrame(0x83, id);
                        SendFrame(0x94, LogStatus());
                        return;
                    case 0x1D:
                        SendSectors(BinaryPrimitives.ReadUInt16BigEndian(body), BinaryPrimitives.ReadUInt16BigEndian(body.AsSpan(2)));
                        return;
                    default: SendFrame(0x84, id); return;
                }
                SendFrame(0x83, id);
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is ArgumentException)
            {
                SendFrame(0x84, id);
            }
        }

        void SendFrame(byte id, params byte[] body)
        {
            byte[] f = new byte[body.Length + 8];
            f[0] = 0xA0;
            f[1] = 0xA1;
            f[2] = (byte)((body.Length + 1) >> 8);
            f[3] = (byte)(body.Length + 1);
            f[4] = id;
            body.CopyTo(f, 5);
            f[f.Length - 3] = Xor(f, 4, body.Length + 1);
            f[f.Length - 2] = 0x0D;
            f[f.Length - 1] = 0x0A;
            Write(f);
        }

        /// <summary>The 34-byte little-endian body of the 0x94 log status message.</summary>
        byte[] LogStatus()
        {
            byte[] s = new byte[34];
            lock (stateLock)
            {
                BinaryPrimitives.WriteInt32LittleEndian(s, memoryUsed);
                BinaryPrimitives.WriteUInt16LittleEndian(s.AsSpan(4), (ushort)Math.Max(0, 255 - memoryUsed / SectorSize));
                BinaryPrimitives.WriteUInt16LittleEndian(s.AsSpan(6), 255);
                for (int i = 0; i < logConditions.Length; i++)
                    BinaryPrimitives.WriteUInt32LittleEndian(s.AsSpan(8 + 4 * i), logConditions[i]);
                s[32] = (byte)(IsLogging ? 1 : 0);
                s[33] = (byte)(LogOverwrite == 1 ? 1 : 0);
            }
            return s;
        }

        /// <summary>
        /// ACK, then the raw bytes of the sectors asked for (within the memory), with nothing
        /// else written in between.
        /// </summary>
        void SendSectors(int start, int count)
        {
            int first = Math.Min(start, SectorCount) * SectorSize;
            int end = Math.Min(start + count, SectorCount) * SectorSize;
            byte[] data;
            lock (stateLock)
                data = memory.AsSpan(first, end - first).ToArray();
            lock (writeLock)
            {
                SendFrame(0x83, 0x1D);
                Write(data);
            }
        }
    }
}
