using System;
using System.Collections.Generic;

namespace LoggerLib.Skytraq
{
    /// <summary>
    /// One Skytraq binary message: A0 A1, payload length (2 bytes, big-endian), payload (message
    /// id, then body), checksum (XOR of the payload bytes), 0D 0A.
    /// </summary>
    public class SkytraqTransportMessageModel
    {
        public byte MessageID { get; private set; }

        public byte[] MessageBody { get; private set; }

        /// <summary>
        /// A null body is an empty one.
        /// </summary>
        public SkytraqTransportMessageModel(byte id, byte[] body)
        {
            MessageID = id;
            MessageBody = body ?? new byte[0];
        }

        /// <summary>
        /// The whole frame as it goes on the line.
        /// </summary>
        public byte[] Message
        {
            get
            {
                int payloadLength = MessageBody.Length + 1;
                byte[] message = new byte[payloadLength + 7];
                message[0] = 0xA0;
                message[1] = 0xA1;
                message[2] = (byte) (payloadLength >> 8);
                message[3] = (byte) payloadLength;
                message[4] = MessageID;
                Array.Copy(MessageBody, 0, message, 5, MessageBody.Length);
                message[payloadLength + 4] = Checksum(message, payloadLength);
                message[payloadLength + 5] = 0x0D;
                message[payloadLength + 6] = 0x0A;
                return message;
            }
        }

        /// <summary>
        /// XOR of the payload bytes of a frame, which start at index 4.
        /// </summary>
        internal static byte Checksum(IList<byte> frame, int payloadLength)
        {
            byte checksum = 0;
            for (int i = 4; i < payloadLength + 4; i++)
            {
                checksum ^= frame[i];
            }
            return checksum;
        }

        public override string ToString()
        {
            return string.Format("id:{0:X2} body:{1}", MessageID, BitConverter.ToString(MessageBody).Replace("-", ""));
        }
    }
}
