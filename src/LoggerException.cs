/*
 * Application exception that declares its own Message property, settable from inside this
 * assembly. Message is saved under the "msg" key when serialized, restored by the serialization
 * constructor, and appended in ToString.
 */
using System;
using System.Runtime.Serialization;

namespace LoggerLib
{
    [Serializable]
    public class LoggerException : System.ApplicationException
    {
        public string Message { get; internal set; }

        private const string MsgSerialName = "msg";
		
        public LoggerException(string message, Exception ex) : base(message, ex)
        {
            this.Message = message;
        }

        public LoggerException(string message)
            : base(message)
        {
            this.Message = message;
        }

        /// <summary>
        /// Leaves Message null; the derived NMEA exceptions use this constructor and set Message
        /// afterwards.
        /// </summary>
        internal LoggerException()
            : base()
        {
        }

        protected LoggerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            // Reads back the value that GetObjectData stored under the same key.
            this.Message = (string)info.GetValue(MsgSerialName, typeof(string));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            info.AddValue(MsgSerialName, this.Message);
        }
		
		public override string ToString ()
		{
			// The result is the base text, a colon, then Message.
			return base.ToString() + ":" + this.Message;
		}
    }
}
