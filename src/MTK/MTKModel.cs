using System;
using System.Collections.Generic;
using LoggerLib.NMEA;
using LoggerLib.TELDEVIA;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Model of an MTK logger. It reads the logger's replies into the context's parameters, hands
    /// log data to the download handler, and removes the sent command each reply answers.
    /// </summary>
    public class MTKModel : DeviceModel
    {
        /// <summary>
        /// A property marked out of date is asked for again only after this time.
        /// </summary>
        private static readonly TimeSpan RequestInterval = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Properties of the PMTK182,3,n replies, indexed by n.
        /// </summary>
        private static readonly MTKProperty[] LogParameters =
        {
            MTKProperty.DATA_NONE, MTKProperty.DATA_NONE, MTKProperty.DATA_LOG_FORMAT,
            MTKProperty.DATA_LOG_TIME_INTERVAL, MTKProperty.DATA_LOG_DISTANCE_INTERVAL,
            MTKProperty.DATA_LOG_SPEED_INTERVAL, MTKProperty.DATA_LOG_OVERWRITE_STATUS,
            MTKProperty.DATA_LOG_STATUS, MTKProperty.DATA_MEM_USED, MTKProperty.DATA_FLASH_TYPE,
            MTKProperty.DATA_MEM_PTS_LOGGED
        };

        private readonly DeviceContext dc;

        /// <summary>
        /// Out of date properties, with the time each was last asked for (MinValue: not yet).
        /// </summary>
        private readonly Dictionary<MTKProperty, DateTime> changed = new Dictionary<MTKProperty, DateTime>();

        private bool isStopErase;

        public MTKModel(DeviceContext context)
        {
            dc = context;
            dc.RcvdDataPacketEvent += context_DataPacketEvent;
        }

        public MTKLogDownloadHandler mtkLogHandler { get; private set; }

        /// <summary>
        /// The model string the logger reports.
        /// </summary>
        public string device { get; protected set; }

        public bool IsLoggingActive { get; private set; }

        public bool IsLogOrEraseOngoing { get; set; }

        /// <summary>
        /// Log memory size in bytes, known once the flash type was read.
        /// </summary>
        public int MemSize { get; private set; }

        /// <summary>
        /// Setting it ends the wait for an erase, as the erase answer does.
        /// </summary>
        public bool IsStopErase
        {
            get { return isStopErase; }
            set
            {
                isStopErase = value;
                if (value)
                {
                    endErase();
                }
            }
        }

        public void setLogHandler(MTKLogDownloadHandler handler)
        {
            mtkLogHandler = handler;
        }

        public void setLoggingActive(bool active)
        {
            IsLoggingActive = active;
        }

        /// <summary>
        /// Marks the property's value out of date, so the controller asks for it again.
        /// </summary>
        public void setChanged(MTKProperty property)
        {
            lock (changed)
            {
                changed[property] = DateTime.MinValue;
            }
        }

        /// <summary>
        /// True for a property marked out of date and not asked for within the last few seconds;
        /// the time it is asked is then recorded.
        /// </summary>
        public bool isDataNeedsRequest(DateTime now, MTKProperty property)
        {
            lock (changed)
            {
                DateTime asked;
                if (changed.TryGetValue(property, out asked) && now - asked >= RequestInterval)
                {
                    changed[property] = now;
                    return true;
                }
            }
            return false;
        }

        private void context_DataPacketEvent(object sender, RcvdDataPacketEventArgs e)
        {
            NMEAData sNmea = e.Packet as NMEAData;
            if (sNmea == null || sNmea.Count == 0)
            {
                return;
            }
            if (!analyseLoggerNmea(sNmea))
            {
                analyseNMEA(sNmea);
            }
            dc.cmdQueue.removeFromSentCmds(new TELDEVIAVisitor(getAnsweredCommand(sNmea)));
        }

        /// <summary>
        /// The start of the sentence the reply answers: PMTK001,182,7,3 answers PMTK182,7 and
        /// PMTK500 answers PMTK400. Any other sentence is given as it stands.
        /// </summary>
        private static string getAnsweredCommand(NMEAData sNmea)
        {
            int code;
            if (sNmea[0] == "PMTK001" && sNmea.Count >= 3)
            {
                return "PMTK" + string.Join(",", sNmea.GetRange(1, sNmea.Count - 2));
            }
            if (sNmea[0].StartsWith("PMTK") && int.TryParse(sNmea[0].Substring(4), out code) && code >= 500 && code < 800)
            {
                return "PMTK" + (code - 100);
            }
            return sNmea.ToString();
        }

        /// <summary>
        /// Reads the logger's own sentences. Returns false for any other sentence.
        /// </summary>
        protected virtual bool analyseLoggerNmea(NMEAData sNmea)
        {
            switch (sNmea[0])
            {
                case "PMTK001":
                    if (sNmea.Count >= 4 && sNmea[1] == "182" && sNmea[2] == "6")
                    {
                        endErase();
                    }
                    return true;
                case "PMTK182":
                    analyseLogReply(sNmea);
                    return true;
                case "PMTK500":
                    setValue(MTKProperty.DATA_FIX_PERIOD, toInt(sNmea, 1, 10));
                    return true;
                case "PMTK501":
                    setValue(MTKProperty.DATA_DGPS_MODE, toInt(sNmea, 1, 10));
                    return true;
                case "PMTK513":
                    setValue(MTKProperty.DATA_SBAS_STATUS, toInt(sNmea, 1, 10));
                    return true;
                case "PMTK514":
                    setValue(MTKProperty.DATA_NMEA_OUTPUT_PERIOD, fieldsFrom(sNmea, 1));
                    return true;
                case "PMTK530":
                    setValue(MTKProperty.DATA_DATUM_MODE, toInt(sNmea, 1, 10));
                    return true;
                case "PMTK705":
                    setValue(MTKProperty.DATA_MTK_RELEASE, sNmea[1]);
                    return true;
                case "PMTK707":
                    setValue(MTKProperty.DATA_AGPS_STORED_RANGE, fieldsFrom(sNmea, 1));
                    return true;
                case "HOLUX241":
                    if (sNmea.Count == 3 && sNmea[1] == "3")
                    {
                        setValue(MTKProperty.DATA_DEVICE_NAME, sNmea[2]);
                    }
                    return true;
            }
            return sNmea[0].StartsWith("PMTK");
        }

        /// <summary>
        /// PMTK182,3,n,value is a log parameter; PMTK182,8,address,data is log memory.
        /// </summary>
        private void analyseLogReply(NMEAData sNmea)
        {
            if (sNmea.Count >= 4 && sNmea[1] == "3")
            {
                int n = toInt(sNmea, 2, 10);
                if (n < LogParameters.Length && LogParameters[n] != MTKProperty.DATA_NONE)
                {
                    MTKProperty property = LogParameters[n];
                    bool isHex = property != MTKProperty.DATA_LOG_TIME_INTERVAL && property != MTKProperty.DATA_LOG_DISTANCE_INTERVAL
                                 && property != MTKProperty.DATA_LOG_SPEED_INTERVAL && property != MTKProperty.DATA_LOG_OVERWRITE_STATUS;
                    int value = toInt(sNmea, 3, isHex ? 16 : 10);
                    if (property == MTKProperty.DATA_LOG_STATUS)
                    {
                        IsLoggingActive = (value & 0x2) != 0;
                    }
                    else if (property == MTKProperty.DATA_FLASH_TYPE)
                    {
                        MemSize = 1 << (value & 0xFF);
                    }
                    setValue(property, value);
                }
            }
            else if (sNmea.Count >= 4 && sNmea[1] == "8" && mtkLogHandler != null)
            {
                mtkLogHandler.analyzeLogPart(toInt(sNmea, 2, 16), sNmea[3]);
            }
        }

        /// <summary>
        /// Keeps the value under the property's name ("log-status" for DATA_LOG_STATUS), takes the
        /// out of date mark away and tells the listeners.
        /// </summary>
        private void setValue(MTKProperty property, object value)
        {
            dc.SetProperty(property.ToString().Substring("DATA_".Length).ToLowerInvariant().Replace('_', '-'), value);
            lock (changed)
            {
                changed.Remove(property);
            }
            OnPropertyChanged(property);
        }

        private void endErase()
        {
            IsEraseOngoing = false;
            IsLogOrEraseOngoing = false;
        }

        private static int toInt(NMEAData sNmea, int index, int fromBase)
        {
            return Convert.ToInt32(sNmea[index], fromBase);
        }

        private static string fieldsFrom(NMEAData sNmea, int index)
        {
            return string.Join(",", sNmea.GetRange(index, sNmea.Count - index));
        }
    }
}
