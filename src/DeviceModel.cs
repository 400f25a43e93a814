using System;
using System.ComponentModel;
using LoggerLib.Cmds;
using LoggerLib.NMEA;

namespace LoggerLib
{
    /// <summary>
    /// Base class for all GPS receiver models.
    /// </summary>
    public class DeviceModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        bool _IsEraseOngoing;

        /// <summary>
        /// Raises PropertyChanged with the enum member's name as the property name, so listeners
        /// must compare against that enum's ToString() text.
        /// </summary>
        protected void OnPropertyChanged(Enum name)
        {
            // Copying the delegate to a local means a handler removed by another thread between
            // the null check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name.ToString()));
            }
        }

        /// <summary>
        /// True if an erase of the memory has been started.
        /// </summary>
        public bool IsEraseOngoing
        {
            get { return _IsEraseOngoing; }
            set
            {
                // Only a real change raises the event, so assigning the same value again sends no
                // notification.
                if (_IsEraseOngoing != value)
                {
                    _IsEraseOngoing = value;
                    OnPropertyChanged(DevicePropertyEventName.STATE_ERASE_ONGOING);
                }
            }
        }
        /// <summary>
        /// The position analyseNMEA fills in.
        /// </summary>
        public GPSRecord gpsPos { get; } = new GPSRecord();

        /// <summary>
        /// Analyses the specified NMEA string putting the result in the gpsPos structure.
        /// </summary>
        /// <param name="sNmea">The NMEA string.</param>
        public bool analyseNMEA(NMEAData sNmea)
        {
            bool result = false;
            try
            {
                if (sNmea.Count == 0)
                {
                    LoggerLibUtils.debugInfo("Problem - report NMEA is 0 length", null);
                }
                else if ((sNmea[0].Length != 0) && (sNmea[0][0] == 'G'))
                {
                    //we presume it is NMEA here
                    if (sNmea[0].StartsWith("GPGGA"))
                    {
                        NMEAUtils.analyzeGPGGA(sNmea, gpsPos);
                    }
                    else if (sNmea[0].StartsWith("GPRMC"))
                    {
                        NMEAUtils.analyzeGPRMC(sNmea, gpsPos);
                    }
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggerLibUtils.debugInfo("AnalyzeNMEA", ex);
            }
            return result;
        }
    }
}
