/*
 * Parses tokenised NMEA sentences into a GPSRecord one field at a time and reports what it filled
 * as a bit mask. Each analyze method first checks the sentence tag and a minimum field count. It
 * then wraps each field in its own try, so a malformed field is logged through debugInfo and the
 * remaining fields still apply. Time and date share the single Utc seconds count: setTime replaces
 * the time of day and setDate replaces the whole-day part. analyzeNMEA tries GPGGA, GPRMC and
 * GPGSV in turn.
 */
using System;
using System.Globalization;
using System.Text;

namespace LoggerLib.NMEA
{
    internal static class NMEAUtils
    {
        /// <summary>
        /// Knots-to-km/h factor, e.g. 10 knots becomes 18.52 km/h.
        /// </summary>
        private const double KMH_PER_KNOT = 1.852;

        /// <summary>
        /// Utc modulo this gives the time of day, and Utc minus that remainder gives the start of
        /// the day.
        /// </summary>
        private const int SECS_PER_DAY = 86400;

        private const string NMEA_GPGGA = "GPGGA";
        private const string NMEA_GPRMC = "GPRMC";
        private const string NMEA_GPGSV = "GPGSV";

        /// <summary>
        /// Flag bits OR'd into the masks the analyze methods return, so a caller can tell which
        /// fields were set by this call.
        /// </summary>
        private const int VALID_UTC = 1;
        private const int VALID_VALID = 2;
        private const int VALID_LAT = 4;
        private const int VALID_LON = 8;
        private const int VALID_HEIGHT = 16;
        private const int VALID_SPEED = 32;
        private const int VALID_HEADING = 64;
        private const int VALID_DSTA = 128;
        private const int VALID_DAGE = 256;
        private const int VALID_HDOP = 1024;
        private const int VALID_NSAT = 4096;
        private const int VALID_MSEC = 262144;

        /// <summary>
        /// Keeps the day part of Utc and replaces only the time of day: with Utc at a midnight plus
        /// 100 s and time 45319, the result is that midnight plus 45319.
        /// </summary>
        private static void setTime(GPSRecord gpsRec, int time)
        {
            int utc = gpsRec.Utc;
            utc -= utc % SECS_PER_DAY;
            utc += time;
            gpsRec.Utc = utc;
        }

        /// <summary>
        /// Keeps the time of day of Utc and replaces the day part with date, which is whole seconds
        /// from the Unix epoch to a midnight.
        /// </summary>
        private static void setDate(GPSRecord gpsRec, int date)
        {
            int utc = gpsRec.Utc % SECS_PER_DAY;
            utc += date;
            gpsRec.Utc = utc;
        }

        /// <summary>
        /// Parses hhmmss[.fff] into Utc and returns true only when a fraction after '.' was stored
        /// in Millisecond. For example, "123519.5" gives 12*3600+35*60+19 = 45319 s and 500 ms. Any
        /// exception returns false, and the time may already have been stored by then.
        /// </summary>
        private static bool setTime(GPSRecord gpsRec, string nmeaTimeStr)
        {
            try
            {
                int time = Int32.Parse(nmeaTimeStr.Substring(0, 2)) * 3600
                       + Int32.Parse(nmeaTimeStr.Substring(2, 2)) * 60
                       + Int32.Parse(nmeaTimeStr.Substring(4, 2));
                setTime(gpsRec, time);
                if (nmeaTimeStr[6] == '.')
                {
                    // Pads the fraction with zeros and keeps three digits, so ".5" gives 500 ms
                    // and ".1234" gives 123 ms.
                    gpsRec.Millisecond = Int32.Parse((nmeaTimeStr.Substring(7) + "000").Substring(0, 3));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Parses ddmmyy, mapping years 70-99 to the 1900s and 00-69 to the 2000s. That day's
        /// midnight is turned into whole seconds since the Unix epoch and merged by setDate. An
        /// invalid day or month throws from the DateTime constructor to the caller.
        /// </summary>
        private static void setDate(GPSRecord gpsRec, string date)
        {
            int ddmmyy = Int32.Parse(date);
            int day = ddmmyy / 10000;
            int month = (ddmmyy / 100) % 100;
            int year = (ddmmyy % 100) + ((ddmmyy % 100) >= 70 ? 1900 : 2000);
            TimeSpan ts = new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            setDate(gpsRec, (int)Math.Floor(ts.TotalSeconds));
        }


        /// <summary>
        /// Latitude is ddmm.mmmm: two degree digits plus minutes/60, negated for any hemisphere
        /// other than "N". For example, "4807.038" with "S" gives about -48.1173.
        /// </summary>
        private static void setLatitude(GPSRecord gpsRec, string lat, string pol)
        {
            gpsRec.Latitude = (Double.Parse(lat.Substring(0, 2), CultureInfo.InvariantCulture) + Double.Parse(lat.Substring(2), CultureInfo.InvariantCulture) / 60.0)
                * (pol.Equals("N") ? 1 : -1);
        }

        /// <summary>
        /// Longitude is dddmm.mmmm with three degree digits, negated for any hemisphere other than
        /// "E". For example, "01131.000" with "E" gives 11 + 31/60, about 11.5167.
        /// </summary>
        private static void setLongitude(GPSRecord gpsRec, string lon, string pol)
        {
            gpsRec.Longitude = (Double.Parse(lon.Substring(0, 3), CultureInfo.InvariantCulture) + Double.Parse(lon.Substring(3), CultureInfo.InvariantCulture) / 60.0)
                * (pol.Equals("E") ? 1 : -1);

        }

        /// <summary>
        /// Returns the first nonzero mask. A sentence that matches none of the parsers falls
        /// through to GPGSV, whose mask is 0 in every case.
        /// </summary>
        public static int analyzeNMEA(NMEAData sNmea, GPSRecord gpsRec)
        {
            int result = analyzeGPGGA(sNmea, gpsRec);
            if (result != 0)
            {
                return result;
            }
            result = analyzeGPRMC(sNmea, gpsRec);
            if (result != 0)
            {
                return result;
            }
            result = analyzeGPGSV(sNmea, gpsRec);
            return result;
        }

        /// <summary>
        /// Handles GPRMC with at least 10 fields: 1 time, 3-4 latitude, 5-6 longitude, 7 speed, 8
        /// heading and 9 date; field 2 is not read. Both time and date set VALID_UTC, while
        /// VALID_MSEC is added only when the time has a fraction. Empty fields leave the record
        /// unchanged and set no bit.
        /// </summary>
        public static int analyzeGPRMC(NMEAData sNmea, GPSRecord gpsRec)
        {
            int found = 0;
            if (sNmea[0].Equals(NMEA_GPRMC)
                && sNmea.Count >= 10)
            {
                try
                {
                    if (sNmea[1].Length != 0) //utc
                    {
                        if (setTime(gpsRec, sNmea[1]))
                        {
                            found |= VALID_MSEC;
                        }
                        found |= VALID_UTC;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC1", ex);
                }
                try
                {
                    if (sNmea[3].Length != 0) //latitude
                    {
                        setLatitude(gpsRec, sNmea[3], sNmea[4]);
                        found |= VALID_LAT;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC3", ex);
                }
                try
                {
                    if (sNmea[5].Length != 0) //longitude
                    {
                        setLongitude(gpsRec, sNmea[5], sNmea[6]);
                        found |= VALID_LON;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC5", ex);
                }
                try
                {
                    if (sNmea[7].Length != 0) //speed
                    {
                        // Speed arrives in knots and is stored in km/h.
                        gpsRec.Speed = float.Parse(sNmea[7], CultureInfo.InvariantCulture) * (float)KMH_PER_KNOT; // remember the speed is normally in knots 
                        found |= VALID_SPEED;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC7", ex);
                }
                try
                {
                    if (sNmea[8].Length != 0) //heading
                    {
                        gpsRec.Heading = float.Parse(sNmea[8], CultureInfo.InvariantCulture);
                        found |= VALID_HEADING;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC8", ex);
                }
                try
                {
                    if (sNmea[9].Length != 0) //date time
                    {
                        // setDate keeps the time of day already set from field 1, so the two
                        // fields combine into one Utc value.
                        setDate(gpsRec, sNmea[9]);
                        found |= VALID_UTC;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPRMC9", ex);
                }
            }
            return found;
        }

        /// <summary>
        /// Logs the prefix, a colon and all fields joined by commas, for example
        /// "GPRMC7:GPRMC,...", together with the exception.
        /// </summary>
        private static void debugInfo(NMEAData sNmea, string prefix, Exception e)
        {
            StringBuilder buf = new StringBuilder(256);
            buf.Append(prefix);
            buf.Append(':');
            for (int i = 0; i < sNmea.Count; i++)
            {
                if (i != 0)
                {
                    buf.Append(',');
                }
                buf.Append(sNmea[i]);
            }
            LoggerLibUtils.debugInfo(buf.ToString(), e);
        }

        /// <summary>
        /// Handles GPGGA with at least 12 fields: time, latitude, longitude, fix quality,
        /// satellites used, HDOP, altitude and geoid separation. Differential age and station are
        /// read as well when 14 or 15 fields are present.
        /// </summary>
        public static int analyzeGPGGA(NMEAData sNmea, GPSRecord gpsRec)
        {
            int found = 0;
            if (sNmea[0].Equals(NMEA_GPGGA)
                && sNmea.Count >= 12)
            {
                try
                {
                    if (sNmea[1].Length != 0) //utc
                    {
                        if (setTime(gpsRec, sNmea[1]))
                        {
                            found |= VALID_MSEC;
                        }
                        found |= VALID_UTC;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA1", ex);
                }
                try
                {
                    if (sNmea[2].Length != 0) //lat
                    {
                        setLatitude(gpsRec, sNmea[2], sNmea[3]);
                        found |= VALID_LAT;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA2", ex);
                }
                try
                {
                    if (sNmea[4].Length != 0) //lon
                    {
                        setLongitude(gpsRec, sNmea[4], sNmea[5]);
                        found |= VALID_LON;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA4", ex);
                }
                try
                {
                    if (sNmea[6].Length != 0) //fix
                    {
                        // Stores the fix quality as a single bit: quality 0 gives 1, 1 gives 2 and
                        // 2 gives 4.
                        gpsRec.Valid = 1 << Int32.Parse(sNmea[6]);
                        found |= VALID_VALID;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA6", ex);
                }
                try
                {
                    if (sNmea[7].Length != 0) //nsat
                    {
                        // Satellites used go from bit 8 upward while the low byte, filled from
                        // GPGSV, is kept: 8 used and 12 in view gives 0x080C.
                        gpsRec.Nsat = Int32.Parse(sNmea[7]) << 8 | (gpsRec.Nsat & 0xff);
                        found |= VALID_NSAT;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA7", ex);
                }
                try
                {
                    if (sNmea[8].Length != 0) //hdop
                    {
                        // HDOP is stored in hundredths and truncated, so "1.25" gives 125.
                        gpsRec.Hdop = (int)(float.Parse(sNmea[8], CultureInfo.InvariantCulture) * 100f);
                        found |= VALID_HDOP;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA8", ex);
                }
                try
                {
                    if (sNmea[9].Length != 0) //height
                    {
                        gpsRec.Height = float.Parse(sNmea[9], CultureInfo.InvariantCulture);
                        found |= VALID_HEIGHT;
                    }
                    // The geoid separation is added to the altitude, so 545.4 and 46.9 give about
                    // 592.3. This shares the try block with the altitude, so a bad altitude skips
                    // this field too.
                    if (sNmea[11].Length != 0) //geoid diff
                    {
                        gpsRec.Geoid = float.Parse(sNmea[11], CultureInfo.InvariantCulture);
                        gpsRec.Height = gpsRec.Height + gpsRec.Geoid;
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGGA9/11", ex);
                }
                // Fields 13 and 14 are optional and are read only when the sentence is long enough
                // to hold them.
                if (sNmea.Count >= 14)
                {
                    try
                    {
                        if (sNmea[13].Length != 0) // diffage
                        {
                            gpsRec.DAge = Int32.Parse(sNmea[13]);
                            found |= VALID_DAGE;
                        }
                    }
                    catch (Exception ex)
                    {
                        debugInfo(sNmea, "GPGGA13", ex);
                    }
                }
                if (sNmea.Count >= 15)
                {
                    try
                    {
                        if (sNmea[14].Length != 0) // diffStation
                        {
                            gpsRec.DSTA = Int32.Parse(sNmea[14]);
                            found |= VALID_DSTA;
                        }
                    }
                    catch (Exception ex)
                    {
                        debugInfo(sNmea, "GPGGA14", ex);
                    }
                }
            }
            return found;
        }

        /*
         * Sample input (#25 is the SNR fields)
         *
         * 1    = Total number of messages of this type in this cycle	
         * 2    = Message number	
         * 3    = Total number of SVs in view	     
         * 4    = SV PRN number	
         * 5    = Elevation in degrees, 90° maximum    
         * 6    = Azimuth, degrees from true north, 000 to 359    
         * 7    = SNR, 00-99 dB (null when not tracking)    
         * 8-11 = Information about second SV, same format as fields 4-7    
         * 12-15= Information about third SV, same format as fields 4-7    
         * 16-19= Information about fourth SV, same format as fields 4-7    
         *
         * $GPGSV,2,1,08,29,82,238,33,05,67,311,34,12,49,275,42,20,45,037,39*75
         * $GPGSV,2,2,08,15,32,172,31,18,26,107,24,23,16,245,22,06,06,075,*7C
         *
         */
        
        public static int analyzeGPGSV(NMEAData sNmea, GPSRecord gpsRec)
        {
            // Handles GPGSV with at least 8 fields. Fields 1 and 2 are parsed only so that bad
            // values get logged. Field 3, satellites in view, goes into the low byte of Nsat while
            // bits 8-15 from GPGGA are kept. No flag is set, so the mask is always 0.
            int found = 0;
            if (sNmea[0].Equals(NMEA_GPGSV)
                && sNmea.Count >= 8) // minimum of one satellite: the id and 3 fields, plus 4 for the satellite
            {
                try
                {
                    if (sNmea[1].Length != 0) // messages of this type in cycle
                    {
                        Int32.Parse(sNmea[1]);
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGSV1", ex);
                }
                try
                {
                    if (sNmea[2].Length != 0) // message number in cycle
                    {
                        Int32.Parse(sNmea[2]);
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGSV2", ex);
                }
                try
                {
                    if (sNmea[3].Length != 0) // Number of SVs in view
                    {
                        gpsRec.Nsat = ((gpsRec.Nsat & 0xff00) | Int32.Parse(sNmea[3]));
                    }
                }
                catch (Exception ex)
                {
                    debugInfo(sNmea, "GPGSV3", ex);
                }
            }
            return found;
        }
    }
}
