using System;
using System.Text;
using System.Collections.Concurrent;

namespace LoggerLib.NMEA
{
    /// <summary>
    /// A simple state machine to process text based messages.
    /// The usage is simply:
    /// while there is more data
    ///     response = reader.getResponse()
    /// </summary>
    public class NMEAReaderState : LinkDecoderState
    {
        /// <summary>
        /// 4352 bytes for one field. A field reaching this length is treated as an error and its
        /// sentence is dropped.
        /// </summary>
        const int C_CMDBUF_SIZE = 256 * 16 + 256;

        /// <summary>
        /// This enumeration describes all of the
        /// possible states for the state machine.
        /// </summary>
        enum nmeaDecoderStates
        {
            C_INITIAL_STATE = 0,	/* Start State */
            C_START_STATE,		    /* Start recording message      */
            C_FIELD_STATE,		    /* Start recording field        */
            C_STAR_STATE,		    /* Check checksum flag          */
            C_CHECKSUM_CHAR1_STATE,	/* Checksum 1st byte            */
            C_EOL_STATE = 6,	    /* Wait for end of messge       */
            C_ERROR_STATE,		    /* Error decoding message       */
            C_FOUND_STATE		    /* Message found                */
        }
        nmeaDecoderStates current_state;

        NMEAData vCmd = new NMEAData();
        byte[] cmd_buf = new byte[C_CMDBUF_SIZE];
        int cmd_buf_p;
        int checksum;
        int read_checksum;

        /// <summary>
        /// Returns one complete sentence, or null when the buffered bytes run out mid-sentence.
        /// Partial state carries over to the next call.
        /// </summary>
        public object getDataPacket(DeviceContext context)
        {
            return getResponse(context);
        }

        public void exitState(DeviceContext context)
        {
            
        }

        /// <summary>
        /// Resetting here drops any sentence that was half-read before this state was entered.
        /// </summary>
        public void enterState(DeviceContext context)
        {
            current_state = nmeaDecoderStates.C_INITIAL_STATE;
            vCmd.Clear();
        }

        public bool IsIgnorePositionNMEA
        {
            get; set;
        }

        /// <summary>
        /// Method to analyse the NMEA cmd_buf and a pointer to the respective StructNMEA struct.
        /// It places ordered on fields acording to their field - If there are less elements in the string than 
        /// in the structnmea struct, then these values are not updated!
        /// 
        /// sets the gps record on a valid CMD
        /// </summary>
        NMEAData getResponse(DeviceContext context)
        {
            // Errors are recorded only to clear the collected fields; they are never thrown.
            LoggerException error = null;
            SerialConnection sp = context.sp;
            bool isConnected = sp.IsConnected;

            // if the last packet found was valid, then reset
            if (current_state == nmeaDecoderStates.C_FOUND_STATE)
            {
                current_state = nmeaDecoderStates.C_START_STATE;
            }

            // isConnected is read once on entry. It is cleared below to stop after a single
            // sentence.
            while (isConnected && !context.SerialBuffer.IsEmpty)
            {
                // Get a single byte from the incoming SerialConnection data
                byte ch = context.SerialBuffer.getReadBufferByte();

                if (ch == '$' && vCmd.Count != 0)
                {
                    LoggerLibUtils.debugInfo("Potential issue with read of serial buffer.", null);
                }

                // Select which action is going to be taken based upon
                // the current_state of the state machine.
                switch (current_state)
                {
                    case nmeaDecoderStates.C_EOL_STATE:
                        if (ch == '\n' || ch == '\r')
                        {
                            current_state = nmeaDecoderStates.C_FOUND_STATE;
                            // Ending the loop here returns exactly one sentence per call. With
                            // IsIgnorePositionNMEA, "GP" sentences keep the loop running, and the
                            // next byte discards them, unless no more bytes follow.
                            isConnected = false;
                            if (IsIgnorePositionNMEA)
                            {
                                isConnected = vCmd[0].StartsWith("GP");
                            }
                            // stop processing if a valid packet has been found
                            break;
                        }
                        current_state = nmeaDecoderStates.C_ERROR_STATE;
                        break;

                    case nmeaDecoderStates.C_FOUND_STATE:
                    // In start state a stray byte other than CR or LF is an error. In initial
                    // state such bytes are skipped until '$'. CR and LF between sentences are
                    // always ignored.
                    case nmeaDecoderStates.C_INITIAL_STATE: // errors roll over to here too
                    case nmeaDecoderStates.C_START_STATE:
                        if (current_state == nmeaDecoderStates.C_FOUND_STATE)
                        {
                            current_state = nmeaDecoderStates.C_START_STATE;
                        }
                        vCmd.Clear();
                        if (ch == '$') /* Start of Protocol */
                        {
                            current_state = nmeaDecoderStates.C_FIELD_STATE;
                            // The checksum covers the bytes after '$' only. An error of an earlier
                            // sentence does not clear this one.
                            cmd_buf_p = 0;
                            checksum = 0;
                            error = null;
                            break;
                        }
                        if (ch != '\n' && ch != '\r')	/* Should not ignore cr or lf */
                        {
                            if (current_state == nmeaDecoderStates.C_START_STATE)
                            {
                                error = new NMEAIncompleteException();
                                current_state = nmeaDecoderStates.C_ERROR_STATE;
                            }
                        }
                        break;

                    case nmeaDecoderStates.C_FIELD_STATE:
                        if (ch == '\n' || ch == '\r')
                        {
                            // A sentence that ends without '*' is accepted without any checksum
                            // check, its last field stored as at '*'.
                            vCmd.Add(Encoding.ASCII.GetString(cmd_buf, 0, cmd_buf_p));
                            current_state = nmeaDecoderStates.C_EOL_STATE;
                            break;
                        }
                        if (ch == '*')    /* Checksum follows *          */
                        {
                            current_state = nmeaDecoderStates.C_STAR_STATE;

                            /* Store last field */
                            vCmd.Add(Encoding.ASCII.GetString(cmd_buf, 0, cmd_buf_p));
                            break;
                        }
                        if (ch == ',')   /* Next field follows ,        */
                        {
                            // Commas are XORed too, because the checksum covers everything between
                            // '$' and '*'.
                            checksum ^= ch;
                            vCmd.Add(Encoding.ASCII.GetString(cmd_buf, 0, cmd_buf_p));
                            cmd_buf_p = 0;
                            break;
                        }
                        cmd_buf[cmd_buf_p++] = ch;	/* Store protocol tag          */
                        checksum ^= ch;		/* Checksum are all Exclusive-OR'd */
                        break;

                    case nmeaDecoderStates.C_STAR_STATE:
                        if (ch == '\n' || ch == '\r')
                        {
                            current_state = nmeaDecoderStates.C_ERROR_STATE;
                            break;
                        }

                        // The first checksum digit accepts upper- or lower-case hex.
                        if (((ch >= '0'
                            && ch <= '9'))
                            || ((ch >= 'A'
                            && ch <= 'F'))
                            || ((ch >= 'a'
                            && ch <= 'f')))
                        {
                            if (ch >= '0' && ch <= '9')    /* Convert 1st character */
                            {
                                read_checksum = (ch - '0') << 4;
                            }

                            else if (ch >= 'A' && ch <= 'F') /* to binary             */
                            {
                                read_checksum = (ch - 'A' + 0xA) << 4;
                            }

                            else
                            {
                                read_checksum = (ch - 'a' + 0xA) << 4;
                            }

                            current_state = nmeaDecoderStates.C_CHECKSUM_CHAR1_STATE;
                            break;
                        }
                        error = new NMEAIncompleteException();
                        /*
						 * Stray characters found where checksum should be 
						 * raise error flag and reset state machine        
						 */
                        current_state = nmeaDecoderStates.C_ERROR_STATE;
                        break;

                    case nmeaDecoderStates.C_CHECKSUM_CHAR1_STATE:
                        if (ch == '\n' || ch == '\r')
                        {
                            error = new NMEAIncompleteException();
                            current_state = nmeaDecoderStates.C_ERROR_STATE;
                            break;
                        }
                        // The second checksum digit accepts upper-case hex only.
                        if (((ch >= '0'
                            && ch <= '9'))
                            || ((ch >= 'A'
                            && ch <= 'F')))
                        {
                            if (ch >= '0' && ch <= '9')    /* Convert 2nd character */
                            {
                                read_checksum += (ch - '0');
                            }

                            else               /* to binary             */
                            {
                                read_checksum += (ch - 'A' + 0xA);
                            }

                            if (read_checksum != checksum) /* Compare to calculated checksum*/
                            {
                                error = new NMEAChecksumErrException();
                                /*
								 * No match - raise error flag and reset   
								 */
                                current_state = nmeaDecoderStates.C_ERROR_STATE;
                            }
                            else
                            {
                                current_state = nmeaDecoderStates.C_EOL_STATE;
                            }
                            break;
                        }
                        error = new NMEAIncompleteException();
                        /*
						 * Stray characters found where checksum should be 
						 * raise error flag and reset state machine        
						 */
                        current_state = nmeaDecoderStates.C_ERROR_STATE;
                        break;

                    case nmeaDecoderStates.C_ERROR_STATE:
                        if (ch == '\n' || ch == '\r')
                        {
                            current_state = nmeaDecoderStates.C_START_STATE;
                        }
                        break;

                    default:
                        /* Unknown state */
                        current_state = nmeaDecoderStates.C_ERROR_STATE;
                        break;
                }
                /* End of switch */

                if (cmd_buf_p > (C_CMDBUF_SIZE - 1))
                {
                    error = new LoggerException()
                        {
                            Message = "NMEA Command is too long for internal buffer"
                        };
                    current_state = nmeaDecoderStates.C_ERROR_STATE;
                }

                // An error drops the collected fields and returns to initial state, where bytes
                // are skipped until the next '$'.
                if (current_state == nmeaDecoderStates.C_ERROR_STATE)
                {
                    current_state = nmeaDecoderStates.C_INITIAL_STATE;
                    vCmd.Clear();
                }
            }
            /* End of while */
            if (error != null)
            {
                vCmd.Clear();
            }

            // return value depends upon whether the process has actually completed
            if (current_state == nmeaDecoderStates.C_FOUND_STATE)
            {
                // The list is handed to the caller and replaced, so clearing it later cannot empty
                // the returned sentence.
                NMEAData res = vCmd;
                vCmd = new NMEAData();
                return res;
            }
            return null;
        }
    }
}
