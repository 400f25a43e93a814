using System;
using System.Linq;
using LoggerLib.NMEA;

using LoggerLib.Cmds;
using LoggerLib.Common;


namespace LoggerLib.MTK
{
    /// <summary>
    /// IDevice command to encapsulate all preset mtk commands such as waking up, enter propietary, and
    /// exiting so that we reduce the amount of chatter in our main devices.
    /// </summary>
    public class MTKActionCommand : MacroCommand
    {
        /// <summary>
        /// A null param selects the parameterless command set; any non-null param goes through the
        /// param switch.
        /// </summary>
        public MTKActionCommand(ActionCommandType command, object param = null)
        {
            cmd( command, param);
        }
        // Helper to add commands to add MTK packaging to nmea messages going to the device
        private void addNMEA(String nmea)
        {
            Add(new NMEACommand(nmea, true, false));
        }

        #region Command helper functions
        // The default command functions
        private void cmd(ActionCommandType cmd)
        {
            // Unlisted command types add nothing, so the macro stays empty and HasCommands reports
            // false.
            switch (cmd)
            {
                case ActionCommandType.HOTSTART:
                    addNMEA(PMTK + 101);
                    break;
                case ActionCommandType.WARMSTART:
                    addNMEA(PMTK + 102);
                    break;
                case ActionCommandType.COLDSTART:
                    addNMEA(PMTK + 103);
                    break;
                case ActionCommandType.FACTORYRESET:
                    addNMEA(PMTK + 104);
                    break;
                case ActionCommandType.STARTLOG:
                    Add(new MTKSetLoggingActive(true));
                    break;
                case ActionCommandType.STOPLOG:
                    // Stopping sends the stop sentence first, then records the inactive logging
                    // state.
                    addNMEA(PMTK + 182 + "," + 5);
                    Add(new MTKSetLoggingActive(false));
                    break;
                case ActionCommandType.AUTOLOG_OFF:
                    addNMEA(PMTK + 182 + "," + 11);
                    break;
                case ActionCommandType.AUTOLOG_ON:
                    addNMEA(PMTK + 182 + "," + 10);
                    break;
                case ActionCommandType.STOP_WAITING_FOR_ERASE:
                    Add(new MTKStopEraseCommand());
                    break;
                case ActionCommandType.ERASE_LOG:
                    Add(new MTKEraseCommand());
                    break;
                case ActionCommandType.CANCEL_GETLOG:
                    Add(new MTKCancelDownloadCommand());
                    break;
                case ActionCommandType.EPO_CLEAR:
                    addNMEA(PMTK + 127);
                    // After clearing EPO data, the stored range is requested again so the cached
                    // value matches the device.
                    Add(new MTKRequestDataCommand(MTKProperty.DATA_AGPS_STORED_RANGE));
                    break;
                default:
                    break;
            }
        }

        private void SetAgpsData(byte[] agpsData)
        {
            Add(new MTKUploadAgpsCommand(agpsData));
        }
        /// <summary>
        /// Lists the types this class accepts.
        /// </summary>
        public bool IsSupportedCmd(ActionCommandType cmd)
        {
            switch (cmd)
            {
                case ActionCommandType.HOTSTART:
                case ActionCommandType.WARMSTART:
                case ActionCommandType.COLDSTART:
                case ActionCommandType.FACTORYRESET:
                case ActionCommandType.STARTLOG:
                case ActionCommandType.STOPLOG:
                case ActionCommandType.AUTOLOG_OFF:
                case ActionCommandType.AUTOLOG_ON:
                case ActionCommandType.SET_LOG_TIME_INTERVAL:
                case ActionCommandType.SET_LOG_DISTANCE_INTERVAL:
                case ActionCommandType.SET_LOG_SPEED_INTERVAL:
                case ActionCommandType.SET_DEVICE_NAME:
                case ActionCommandType.STOP_WAITING_FOR_ERASE:
                case ActionCommandType.ERASE_LOG:
                case ActionCommandType.SET_GPS_FIX_INTERVAL:
                case ActionCommandType.SET_LOG_OVERWRITE:
                case ActionCommandType.SET_SBAS_TEST_ENABLED:
                case ActionCommandType.SET_SBAS_ENABLED:
                case ActionCommandType.SET_POWERSAVE_ENABLED:
                case ActionCommandType.CANCEL_GETLOG:
                case ActionCommandType.EPO_CLEAR:
                    return true;
                default:
                    return false;

            }
        }
        // Support for the command/param version
        virtual protected void cmd(ActionCommandType command, Object param)
        {
            // A parameterless call to a setter type falls through to the default case and adds
            // nothing.
            if (param == null)
            {
                cmd(command);
                return;
            }
            // The casts throw InvalidCastException when param has the wrong boxed type, for
            // example a long for an int setter.
            switch (command)
            {
                case ActionCommandType.SET_LOG_TIME_INTERVAL:
                    setLogTimeInterval((int)param);
                    break;
                case ActionCommandType.SET_LOG_DISTANCE_INTERVAL:
                    setLogDistanceInterval((int)param);
                    break;
                case ActionCommandType.SET_LOG_SPEED_INTERVAL:
                    setLogSpeedInterval((int)param);
                    break;
                case ActionCommandType.SET_DEVICE_NAME:
                    setHoluxName((string)param);
                    break;
                case ActionCommandType.SET_GPS_FIX_INTERVAL:
                    setFixInterval((int)param);
                    break;
                case ActionCommandType.SET_LOG_OVERWRITE:
                    setLogOverwrite((bool)param);
                    break;
                case ActionCommandType.SET_SBAS_TEST_ENABLED:
                    setSBASTestEnabled((bool)param);
                    break;
                case ActionCommandType.SET_SBAS_ENABLED:
                    setSBASEnabled((bool)param);
                    break;
                case ActionCommandType.SET_POWERSAVE_ENABLED:
                    setPowerSaveEnabled((bool)param);
                    break;
                default:
                    // Reached for a non-null param with a type that has no setter here, including
                    // the parameterless types.
                    throw new LoggerException { Message = "Unsupported cmd" };
            }

        }
        // Various power ups for logging interval.  Time is in seconds, distance is in meters and speed in kph

        private void setLogTimeInterval(int value)
        {
            int time = value;
            // Zero passes unchanged, and values above 36000 are capped, e.g. 40000 becomes 36000.
            // Negative values are not raised.
            if (time != 0 && time > 36000)
                time = 36000;
            addNMEA(PMTK + 182 + "," + 1 + "," + 3 + "," + time);
        }
        private void setLogDistanceInterval(int value)
        {
            int distance = value;
            // Zero passes unchanged; otherwise the value is kept within 1..36000.
            if (distance != 0 && distance > 36000)
                distance = 36000;
            else if (distance != 0 && distance < 1)
                distance = 1;
            addNMEA(PMTK + 182 + "," + 1 + "," + 4 + "," + distance);
        }

        private void setLogSpeedInterval(int value)
        {
            int speed = value;
            if (speed != 0 && speed > 36000)
                speed = 36000;
            else if (speed != 0 && speed < 1)
                speed = 1;
            // The value is sent multiplied by ten after clamping, e.g. 5 becomes 50 and 36000
            // becomes 360000.
            speed = speed * 10;
            addNMEA(PMTK + 182 + "," + 1 + "," + 5 + "," + speed);
        }

        private void setFixInterval(int value)
        {
            int interval = value;
            // Always kept within 200..30000 with no zero exception, e.g. 100 becomes 200.
            if (interval > 30000)
                interval = 30000;
            else if (interval < 200)
                interval = 200;
            addNMEA(PMTK + 300 + "," + interval + ",0,0,0.0,0.0"); // NMEA 10032006 #220
        }

        private void setLogOverwrite(bool set)
        {
            // Overwrite on sends 1 and off sends 2, not 0.
            addNMEA(PMTK + 182 + "," + 1 + "," + 6 + "," + (set ? "1" : "2"));
        }
        private void setSBASTestEnabled(bool set)
        {
            // The flag is inverted here: enabled sends 0 and disabled sends 1.
            addNMEA(PMTK + 319 + "," + (set ? "0" : "1")); // NMEA 10032008 #221
        }
        private void setSBASEnabled(bool set)
        {
            addNMEA(PMTK + 313 + "," + (set ? "1" : "0")); // NMEA 10032008 #221
        }
        private void setPowerSaveEnabled(bool set)
        {
            addNMEA(PMTK + 320 + "," + (set ? "1" : "0")); // NMEA 10032008 #222
        }
        private void setDGPSMode(int mode)
        {
            if (mode >= 0 && mode <= 2)
                addNMEA(PMTK + 301 + "," + mode.ToString()); // NMEA 10032006 #219
            else
                throw new LoggerException { Message = "Invalid DGPS Mode" };
        }
        private void setDatumMode(int mode)
        {
            if (mode >= 0 && mode <= 2)
                addNMEA(PMTK + 330 + "," + mode); // #224 NMEA 10032006
            else
                throw new LoggerException { Message = "Invalid Datum Mode" };
        }
        private void setHoluxName(String holuxName)
        {
            // Uses the HOLUX241 prefix instead of PMTK; the name is then requested again to
            // refresh the cached value.
            addNMEA("HOLUX241," + 4 + "," + holuxName);
            Add(new MTKRequestDataCommand(MTKProperty.DATA_DEVICE_NAME));
        }
        private void setBtMacAddr(String btMacAddr)
        {
            // Reverses the colon-separated groups, e.g. "11:22:33:44:55:66" becomes
            // "665544332211". Input that does not give 12 characters is ignored silently.
            String reverse = string.Join("", btMacAddr.Split(':').Reverse());
            if (reverse.Length == 12)
            {
                addNMEA(PMTK + 392 + "," + reverse.Substring(0, 6) + "," + reverse.Substring(6, 6));
                Add(new MTKRequestDataCommand(MTKProperty.DATA_BT_MAC_ADDR));
            }
        }
        private void setNMEAPeriods(int[] periods)
        {
            addNMEA(PMTK + 314 + "," + String.Join(",", periods));
        }
        private void setNMEADefaultPeriods()
        {
            // Builds 19 period slots and sets slots 1, 3, 4, 5 and 16 to 1; the rest stay 0.
            int[] periods = new int[19];
            periods[1] = 1;
            periods[3] = 1;
            periods[4] = 1;
            periods[5] = 1;
            periods[16] = 1;


            setNMEAPeriods(periods);
            Add(new MTKRequestDataCommand(MTKProperty.DATA_NMEA_OUTPUT_PERIOD));
        }
        private void setFlashUserOption(bool locked, int updateRate, int baudRate, int GLL_Period, int RMC_Period, int VTG_Period, int GSA_Period, int GSV_Period, int GGA_Period, int ZDA_Period, int MCHN_Period)
        {
            // Only the period arguments are sent; locked, updateRate and baudRate do not appear in
            // the sentence.
            addNMEA(PMTK + 390 + ",0," + GLL_Period + "," + RMC_Period + "," + VTG_Period + "," + GSA_Period + "," + GSV_Period + "," + GGA_Period + "," + ZDA_Period + "," + MCHN_Period);
        }
        private void logImmediate(int value)
        {
            Add(new MTKLogImmediateCommand(value));
        }
        private void recoveryEraseLog()
        {
            Add(new MTKRecoveryEraseCommand());

        }
    #endregion
        readonly static string PMTK = "PMTK";
    }
}
