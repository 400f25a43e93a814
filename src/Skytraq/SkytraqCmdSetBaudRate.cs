/*
 * Builds the Skytraq binary command 0x05, which changes the receiver's serial baud rate. When
 * executed, it sends the command and then switches the local port to the same speed.
 */
using System;
using System.Threading;

namespace LoggerLib.Skytraq
{
    public class SkytraqCmdSetBaudRate : SkytraqBinCommand
    {
        private readonly int speed;

        /// <summary>
        /// Sets the speed and optionally saves to flash 
        /// </summary>
        public SkytraqCmdSetBaudRate(int baudrate, bool toFlash = false, byte portNbr = 0)
        {
            byte baud;
            // Maps each supported rate to a code from 0 to 6; for example, 38400 gives 3. Any
            // other rate throws before a payload exists.
            switch (baudrate)
            {
                case 4800:
                    baud = 0;
                    break;
                case 9600:
                    baud = 1;
                    break;
                case 19200:
                    baud = 2;
                    break;
                case 38400:
                    baud = 3;
                    break;
                case 57600:
                    baud = 4;
                    break;
                case 115200:
                    baud = 5;
                    break;
                case 230400:
                    baud = 6;
                    break;
                default :
                    throw new LoggerException { Message = String.Format("Baud rate of {0} not supported on Skytraq", baudrate)};
            }
            cmd = 0x05;
            // Payload bytes are the port number, the rate code, and 1 to save to flash or 0 to
            // skip it.
            payload = new byte[3];
            payload[0] = portNbr;
            payload[1] = baud;
            payload[2] = toFlash ? (byte)0x01 : (byte)0x00;
            // The requested rate is kept so that execute can set the local port to match.
            speed = baudrate;
        }

        /// <summary>
        /// Set the baudrate in the UART driver after waiting for the transmit buffer to clear
        /// </summary>
        public override void execute(DeviceContext context)
        {
            // Sends the command at the current speed first; the local port changes only after a 48
            // ms pause.
            base.execute(context);
            Thread.Sleep(12 * 4);
            context.sp.Speed = speed;
        }
    }
}
