/*
 * Represents one logged GPS fix or, when holding placeholder values, the layout of fields a logger
 * writes. Each optional field starts at a NO_ sentinel, or null for the satellite arrays and the
 * VOX string, or 0 for the times and log constraints, and its Has property tests against that
 * sentinel, so presence is carried by the values themselves. getLogFormat and getLogFormatRecord
 * convert between presence and a LoggerConstants bitmask, getCommonFormat intersects two layouts
 * and EqualsFormat compares them. The copy constructor, CloneActiveFields and TagFromRecord copy
 * records under different rules, and the geodesy calculator supplies distance and heading on
 * WGS84.
 */
using System;
using System.Linq;
using System.Text;

using LoggerLib.MTK;
using LoggerLib.Gavaghan.Geodesy;

namespace LoggerLib
{
    /// <summary>
    /// GPSRecord for DeviceModel:
    /// A GPSRecord can be employed to define a format or as a complete data record.
    /// In the case that is used as a format the times will be initalized to zero (NO_UTC) and the  
    /// rest of the fields will be initialized to a particular value that represent absence (NO_xxx).
    /// In the case of the complete data record the UTC (epoch time) will be different from zero
    /// and each field contained in this instance will have a dfferent value from its NO_xxx value.
    /// This is tested by hasUtc() and by calling hasXXX() methods the different fields
    /// </summary>
    public class GPSRecord
    {
        /// <summary>
        /// Miles per kilometre: SpeedMph multiplies the stored speed by it, so a Speed of 100 reads
        /// back as about 62.14, and its setter divides by it.
        /// </summary>
        private const float KM_TO_MILES = 0.6213712f;

        // Constant values for fields in Format Record
        private const string VOX_LOG_ON_OFF = "logon";
        /// <summary>
        /// HasRcr treats any value other than this exact pattern as present, 0 included; format
        /// records store HAS_RCR instead.
        /// </summary>
        private const UInt32 NO_RCR = 0x80000007;
        private const UInt32 HAS_RCR = 7;
        /// <summary>
        /// Shared by Utc and TagUtc, and equal to their default, so a time of exactly 0 seconds
        /// reads as absent.
        /// </summary>
        private const int NO_UTC = 0;
        private const int HAS_UTC = 1;
        /// <summary>
        /// Far outside any degree value. This HAS_ value and the others below are placeholders
        /// written into format records, where only presence matters and the number itself carries
        /// nothing.
        /// </summary>
        private const double NO_LAT_LON = -100000;
        private const double HAS_LAT_LON = 0;
        private const int NO_RECCOUNT = -1;
        private const int HAS_RECCOUNT = 0;
        private const int NO_VALID = -1;
        private const int HAS_VALID = 0;
        private const float NO_HEIGHT = -100000;
        private const float HAS_HEIGHT = 0;
        private const float NO_SPEED = -100000;
        private const float HAS_SPEED = 0;
        private const float NO_HEADING = -100000;
        private const float HAS_HEADING = 0;
        private const float NO_GEOID = -100000;
        private const float HAS_GEOID = 0;
        /// <summary>
        /// The three log constraints are unsigned and default to 0, so a new record has none, and a
        /// constraint set to 0 reads as unset.
        /// </summary>
        private const int NO_LOGCONSTRAINT = 0;
        /// <summary>
        /// One sentinel serves pdop, hdop and vdop alike.
        /// </summary>
        private const int NO_XDOP = -1;
        private const int HAS_XDOP = 0;
        private const int NO_DSTA = -1;
        private const int HAS_DSTA = 0;
        private const int NO_DAGE = -1;
        private const int HAS_DAGE = 0;
        private const int NO_NSAT = -1;
        private const int HAS_NSAT = 0;
        private const int NO_MILLISECOND = -1;
        private const int HAS_MILLISECOND = 0;
        private const int NO_DISTANCE = -1;
        private const int HAS_DISTANCE = 0;

        /// <summary>
        /// Seconds since the Unix epoch as read by UTCDateTime; the sub-second part is kept
        /// separately in millisecond.
        /// </summary>
        private int utc;
        /// <summary>
        /// Second timestamp with the same encoding and absent value as utc; TagFromRecord never
        /// writes it.
        /// </summary>
        private int tagutc;
        private int valid = NO_VALID;

        private double latitude = NO_LAT_LON;
        private double longitude = NO_LAT_LON;

        private float height = NO_HEIGHT;
        private float speed = NO_SPEED;
        private float heading = NO_HEADING;

        private int dsta = NO_DSTA;
        private int dage = NO_DAGE;

        private int pdop = NO_XDOP;
        private int hdop = NO_XDOP;
        private int vdop = NO_XDOP;

        /// <summary>
        /// Packs two counts: the low byte is satellites in view and the next byte is satellites in
        /// use. The whole value -1 marks absence.
        /// </summary>
        private int nsat = NO_NSAT;
        /// <summary>
        /// Parallel per-satellite arrays indexed alike. Every copy routine sizes ele, azi, snr and
        /// sidinuse from sid's length. Null means absent, and an empty array is the format
        /// placeholder.
        /// </summary>
        private int[] sid = null;
        private bool[] sidinuse = null;
        private int[] ele = null;
        private int[] azi = null;
        private int[] snr = null;

        private UInt32 rcr = NO_RCR;

        private int millisecond = NO_MILLISECOND;

        private double distance = NO_DISTANCE;

        private float geoid = NO_GEOID;

        /// <summary>
        /// ToString prints this even when it still holds the -1 sentinel.
        /// </summary>
        private int recCount = NO_RECCOUNT;

        private UInt32 logPeriod;
        private UInt32 logSpeed;
        private UInt32 _LogDistance;

        public int Utc { get { return utc; } set { utc = value; } }
        public int TagUtc { get { return tagutc; } set { tagutc = value; } }
        /// <summary>
        /// Holds either a user VOX string or the VOX_LOG_ON_OFF marker; VoxStr hides the marker and
        /// IsLogOn reports it.
        /// </summary>
        private string _VoxStr;

        public int Valid { get { return valid; } set { valid = value; } }

        /// <summary>
        /// When Valid is absent the result is NONE. Otherwise the integer is turned into its
        /// decimal string and parsed into the enum. The setter stores the enum's integer value
        /// directly.
        /// </summary>
        public MTKConstants.ValidType ValidType
        {
            get
            {
                if (HasValid)
                {
                    MTKConstants.ValidType vt;
                    if (Enum.TryParse<MTKConstants.ValidType>(valid.ToString(), out vt))
                        return vt;
                    else
                        return MTKConstants.ValidType.UNKNOWN;
                }
                else
                    return MTKConstants.ValidType.NONE;
            }
            set
            {
                valid = (int)value;
            }
        }
        public double Latitude { get { return latitude; } set { latitude = value; } }
        public double Longitude { get { return longitude; } set { longitude = value; } }

        public float Height { get { return height; } set { height = value; } }
        public float Speed { get { return speed; } set { speed = value; } }
        /// <summary>
        /// Converts on every access rather than storing a second value. Setting 50 stores about
        /// 80.47 in Speed.
        /// </summary>
        public float SpeedMph { get { return (speed * KM_TO_MILES); } set { speed = value / KM_TO_MILES; } }
        public float Heading { get { return heading; } set { heading = value; } }

        public int DSTA { get { return dsta; } set { dsta = value; } }
        public int DAge { get { return dage; } set { dage = value; } }

        public int Pdop { get { return pdop; } set { pdop = value; } }
        public int Hdop { get { return hdop; } set { hdop = value; } }
        public int Vdop { get { return vdop; } set { vdop = value; } }

        public int Nsat { get { return nsat; } set { nsat = value; } }
        /// <summary>
        /// Each setter rewrites one byte and keeps the other. Starting from the absent value -1,
        /// setting NsatInView to 5 gives 0xFF05, so NsatInUse then reads 255.
        /// </summary>
        public int NsatInView { get { return (nsat & 0xff); } set { nsat = (nsat & 0xff00) | (value & 0xff); } }
        public int NsatInUse { get { return ((nsat & 0xff00) >> 8); } set { nsat = (nsat & 0xff) | ((value & 0xff) << 8); } }

        public int[] Sid { get { return sid; } set { sid = value; } }
        public bool[] SIdInUse { get { return sidinuse; } set { sidinuse = value; } }
        public int[] Ele { get { return ele; } set { ele = value; } }
        public int[] Azi { get { return azi; } set { azi = value; } }
        public int[] Snr { get { return snr; } set { snr = value; } }

        public UInt32 Rcr { get { return rcr; } set { rcr = value; } }

        /** Millisecond in second. */
        public int Millisecond { get { return millisecond; } set { millisecond = value; } }

        /** The distance from start to end points of the track built with this record */
        public double Distance { get { return distance; } set { distance = value; } }

        /** Height above WGS-84 datum for altitudes < 18 km **/
        public float Geoid { get { return geoid; } set { geoid = value; } }

        public int RecCount { get { return recCount; } set { recCount = value; } }

        /** Sampling Period in seconds to log record*/
        public UInt32 LogPeriod { get { return logPeriod; } set { logPeriod = value; } }

        /** Minimum speed of movement to log a record, in meters per second*/
        public UInt32 LogSpeed { get { return logSpeed; } set { logSpeed = value; } }

        /** Minimum distance traveled to log a record, in meters*/
        public UInt32 LogDistance { get { return _LogDistance; } set { _LogDistance = value; } }

        /// <summary>
        /// Returns the VOX string if stored, if VOX_LOG_ON_OFF constant return null
        /// </summary>
        public string VoxStr { get { return (VOX_LOG_ON_OFF.Equals(_VoxStr)) ? null : _VoxStr; } set { _VoxStr = value; } }

        /// <summary>
        /// Set if the VOX string is the VOX_LOG_ON_OFF constant, else reset
        /// Get if the VOX string is the VOX_LOG_ON_OFF constant
        /// </summary>
        public bool IsLogOn
        {
            // True only when the stored string is exactly the marker.
            get { return VOX_LOG_ON_OFF.Equals(_VoxStr); }
            // Setting false stores null, which discards any user VOX string as well as the marker.
            internal set { _VoxStr = value ? VOX_LOG_ON_OFF : null; }
        }

        /// <summary>
        /// Every field is left at its absent value, so the result is an empty format that has no
        /// bits in getLogFormat.
        /// </summary>
        public GPSRecord()
        {
            utc = NO_UTC;
        }

        /// <summary>
        /// Deep copy used by Clone: scalars are copied as they are, sentinels included, and the
        /// satellite arrays are duplicated so the two records share no arrays.
        /// </summary>
        public GPSRecord(GPSRecord r)
        {
            this.utc = r.utc;
            this.tagutc = r.tagutc;
            this.valid = r.valid;

            this.latitude = r.latitude;
            this.longitude = r.longitude;

            this.height = r.height;
            this.speed = r.speed;
            this.heading = r.heading;

            this.dsta = r.dsta;
            this.dage = r.dage;

            this.pdop = r.pdop;
            this.hdop = r.hdop;
            this.vdop = r.vdop;

            this.nsat = r.nsat;

            // Whenever r.sid is non-null, r.sidinuse must be too, and both must be at least as
            // long as sid, because it is indexed with sid's indices.
            if (r.sid != null)
            {
                int l = r.sid.Length;

                this.sid = new int[l];
                this.sidinuse = new bool[l];
                if (r.ele != null) this.ele = new int[l];
                if (r.azi != null) this.azi = new int[l];
                if (r.snr != null) this.snr = new int[l];
                // Walks the indices from length-1 down to 0; the counter is reused as the index.
                for (--l; l >= 0; l--)
                {
                    this.sid[l] = r.sid[l];
                    this.sidinuse[l] = r.sidinuse[l];
                    if (r.ele != null) this.ele[l] = r.ele[l];
                    if (r.azi != null) this.azi[l] = r.azi[l];
                    if (r.snr != null) this.snr[l] = r.snr[l];
                }
            }

            this.rcr = r.rcr;

            millisecond = r.millisecond;

            distance = r.distance;

            geoid = r.geoid;
            recCount = r.recCount;

            this.LogDistance = r.LogDistance;
            this.logPeriod = r.logPeriod;
            this.logSpeed = r.logSpeed;
            // Copying through VoxStr, which returns null for the marker, means a source whose
            // IsLogOn is true gives a copy whose IsLogOn is false.
            if (r.VoxStr != null)
                this.VoxStr = r.VoxStr;
        }

        /// <summary>
        /// Overlays onto this record only the fields that r actually has. Anything absent in r
        /// keeps this record's current value, so it merges rather than replaces. The log-on marker
        /// is not carried over, for the same VoxStr reason as in the copy constructor.
        /// </summary>
        public void CloneActiveFields(GPSRecord r)
        {
            if (r.HasUtc) this.Utc = r.Utc;
            if (r.HasTagUtc) this.TagUtc = r.TagUtc;
            if (r.HasValid) this.Valid = r.Valid;

            if (r.HasLatitude) this.Latitude = r.Latitude;
            if (r.HasLongitude) this.Longitude = r.Longitude;

            if (r.HasHeight) this.Height = r.Height;
            if (r.HasSpeed) this.Speed = r.Speed;
            if (r.HasHeading) this.Heading = r.Heading;

            if (r.HasDsta) this.DSTA = r.DSTA;
            if (r.HasDage) this.DAge = r.DAge;

            if (r.HasPdop) this.Pdop = r.Pdop;
            if (r.HasHdop) this.Hdop = r.Hdop;
            if (r.HasVdop) this.Vdop = r.Vdop;

            if (r.HasNsat) this.Nsat = r.Nsat;

            // When r has satellites, this record's satellite arrays are replaced wholesale, and an
            // array r lacks stays at whatever this record held before.
            if (r.HasSid)
            {
                int l = r.Sid.Length;

                this.Sid = new int[l];
                this.SIdInUse = new bool[l];
                if (r.HasEle) this.Ele = new int[l];
                if (r.HasAzi) this.Azi = new int[l];
                if (r.HasSnr) this.Snr = new int[l];

                for (--l; l >= 0; l--)
                {
                    this.Sid[l] = r.Sid[l];
                    this.SIdInUse[l] = r.SIdInUse[l];
                    if (r.HasEle) this.Ele[l] = r.Ele[l];
                    if (r.HasAzi) this.Azi[l] = r.Azi[l];
                    if (r.HasSnr) this.Snr[l] = r.Snr[l];
                }
            }

            if (r.HasRcr) this.Rcr = r.Rcr;

            if (r.HasMillisecond) this.Millisecond = r.Millisecond;
            if (r.HasDistance) this.Distance = r.Distance;
            if (r.HasGeoid) this.Geoid = r.Geoid;
            if (r.HasRecCount) this.RecCount = r.RecCount;
            if (r.HasLogDistance) this.LogDistance = r.LogDistance;
            if (r.HasLogPeriod) this.LogPeriod = r.LogPeriod;
            if (r.HasLogSpeed) this.LogSpeed = r.LogSpeed;
            if (r.HasVoxStr) this.VoxStr = r.VoxStr;
        }

        /// <summary>
        /// Independent copy through the copy constructor; satellite arrays are not shared.
        /// </summary>
        public GPSRecord Clone()
        {
            return new GPSRecord(this);
        }

        /// <summary>
        /// Builds a format record holding just the fields present in both a and b, each set to its
        /// placeholder. Example: if a has latitude and speed and b has latitude and height, only
        /// HasLatitude is true in the result. TagUtc, Geoid, RecCount, VoxStr and the log
        /// constraints are not checked and stay absent.
        /// </summary>
        public static GPSRecord getCommonFormat(GPSRecord a, GPSRecord b)
        {
            GPSRecord r = new GPSRecord();

            if (a.HasUtc && b.HasUtc) r.Utc = HAS_UTC;

            if (a.HasValid && b.HasValid) r.Valid = HAS_VALID;

            if (a.HasLatitude && b.HasLatitude) r.Latitude = HAS_LAT_LON;
            if (a.HasLongitude && b.HasLongitude) r.Longitude = HAS_LAT_LON;

            if (a.HasHeight && b.HasHeight) r.Height = HAS_HEIGHT;
            if (a.HasSpeed && b.HasSpeed) r.Speed = HAS_SPEED;
            if (a.HasHeading && b.HasHeading) r.Heading = HAS_HEADING;

            if (a.HasDsta && b.HasDsta) r.DSTA = HAS_DSTA;
            if (a.HasDage && b.HasDage) r.DAge = HAS_DAGE;

            if (a.HasPdop && b.HasPdop) r.Pdop = HAS_XDOP;
            if (a.HasHdop && b.HasHdop) r.Hdop = HAS_XDOP;
            if (a.HasVdop && b.HasVdop) r.Vdop = HAS_XDOP;

            if (a.HasNsat && b.HasNsat) r.Nsat = HAS_NSAT;

            // Zero-length arrays mark presence without carrying satellite data.
            if (a.HasSid && b.HasSid) r.Sid = new int[0];
            if (a.HasSidInUse && b.HasSidInUse) r.SIdInUse = new bool[0];
            if (a.HasEle && b.HasEle) r.Ele = new int[0];
            if (a.HasAzi && b.HasAzi) r.Azi = new int[0];
            if (a.HasSnr && b.HasSnr) r.Snr = new int[0];

            if (a.HasRcr && b.HasRcr) r.Rcr = HAS_RCR;

            if (a.HasMillisecond && b.HasMillisecond) r.Millisecond = HAS_MILLISECOND;

            if (a.HasDistance && b.HasDistance) r.Distance = HAS_DISTANCE;

            return r;
        }

        /// <summary>
        /// Turns field presence into the LoggerConstants bitmask with one bit per field. TagUtc,
        /// Geoid, RecCount, VoxStr, the log constraints and SIdInUse have no bit and are ignored.
        /// </summary>
        public UInt32 getLogFormat()
        {
            UInt32 flags = 0;

            if (this.HasUtc) flags |= LoggerConstants.LOCOSYS_LOG_UTC;
            if (this.HasValid) flags |= LoggerConstants.LOCOSYS_LOG_VALID;

            if (this.HasLatitude) flags |= LoggerConstants.LOCOSYS_LOG_LATITUDE;
            if (this.HasLongitude) flags |= LoggerConstants.LOCOSYS_LOG_LONGITUDE;
            if (this.HasHeight) flags |= LoggerConstants.LOCOSYS_LOG_HEIGHT;
            if (this.HasSpeed) flags |= LoggerConstants.LOCOSYS_LOG_SPEED;
            if (this.HasHeading) flags |= LoggerConstants.LOCOSYS_LOG_HEADING;

            if (this.HasDsta) flags |= LoggerConstants.LOCOSYS_LOG_DSTA;
            if (this.HasDage) flags |= LoggerConstants.LOCOSYS_LOG_DAGE;

            if (this.HasPdop) flags |= LoggerConstants.LOCOSYS_LOG_PDOP;
            if (this.HasHdop) flags |= LoggerConstants.LOCOSYS_LOG_HDOP;
            if (this.HasVdop) flags |= LoggerConstants.LOCOSYS_LOG_VDOP;

            if (this.HasNsat) flags |= LoggerConstants.LOCOSYS_LOG_NSAT;
            if (this.HasSid) flags |= LoggerConstants.LOCOSYS_LOG_SID;
            if (this.HasEle) flags |= LoggerConstants.LOCOSYS_LOG_ELE;
            if (this.HasAzi) flags |= LoggerConstants.LOCOSYS_LOG_AZI;
            if (this.HasSnr) flags |= LoggerConstants.LOCOSYS_LOG_SNR;

            if (this.HasRcr) flags |= LoggerConstants.LOCOSYS_LOG_RCR;
            if (this.HasMillisecond) flags |= LoggerConstants.LOCOSYS_LOG_MILLISECOND;

            if (this.HasDistance) flags |= LoggerConstants.LOCOSYS_LOG_DISTANCE;

            return flags;
        }

        /// <summary>
        /// Inverse of getLogFormat: each set bit makes the matching field present with its
        /// placeholder. A mask with only the UTC and LATITUDE bits yields Utc 1 and Latitude 0,
        /// with every other Has property false.
        /// </summary>
        public static GPSRecord getLogFormatRecord(UInt32 logFormat)
        {
            GPSRecord r = new GPSRecord();

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_UTC) != 0) r.Utc = HAS_UTC;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_VALID) != 0) r.Valid = HAS_VALID;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_LATITUDE) != 0) r.Latitude = HAS_LAT_LON;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_LONGITUDE) != 0) r.Longitude = HAS_LAT_LON;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_HEIGHT) != 0) r.Height = HAS_HEIGHT;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_SPEED) != 0) r.Speed = HAS_SPEED;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_HEADING) != 0) r.Heading = HAS_HEADING;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_DSTA) != 0) r.DSTA = HAS_DSTA;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_DAGE) != 0) r.DAge = HAS_DAGE;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_PDOP) != 0) r.Pdop = HAS_XDOP;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_HDOP) != 0) r.Hdop = HAS_XDOP;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_VDOP) != 0) r.Vdop = HAS_XDOP;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_NSAT) != 0) r.Nsat = HAS_NSAT;
            // The SID bit covers both satellite ids and their in-use flags, so this record's
            // SIdInUse is never null while Sid is set.
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_SID) != 0) { r.Sid = new int[0]; r.SIdInUse = new bool[0]; }
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_ELE) != 0) r.Ele = new int[0];
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_AZI) != 0) r.Azi = new int[0];
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_SNR) != 0) r.Snr = new int[0];

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_RCR) != 0) r.Rcr = HAS_RCR;
            if ((logFormat & LoggerConstants.LOCOSYS_LOG_MILLISECOND) != 0) r.Millisecond = HAS_MILLISECOND;

            if ((logFormat & LoggerConstants.LOCOSYS_LOG_DISTANCE) != 0) r.Distance = HAS_DISTANCE;

            return r;
        }

        /// <summary>
        /// The Has properties compare with exact equality against the sentinels. This works for the
        /// float and double fields because sentinels are assigned directly rather than computed.
        /// </summary>
        public bool HasRecCount
        {
            get { return (RecCount != NO_RECCOUNT); }
        }

        public bool HasUtc
        {
            get { return (Utc != NO_UTC); }
        }

        public bool HasTagUtc
        {
            get { return (TagUtc != NO_UTC); }
        }

        public bool HasValid
        {
            get { return (Valid != NO_VALID); }
        }

        /// <summary>
        /// A position needs both coordinates; DistanceKilometers relies on this.
        /// </summary>
        public bool HasPosition
        {
            get { return (HasLatitude && HasLongitude); }
        }

        public bool HasLatitude
        {
            get { return (Latitude != NO_LAT_LON); }
        }

        public bool HasLongitude
        {
            get { return (Longitude != NO_LAT_LON); }
        }

        public bool HasHeight
        {
            get { return (Height != NO_HEIGHT); }
        }

        public bool HasSpeed
        {
            get { return (Speed != NO_SPEED); }
        }

        public bool HasHeading
        {
            get { return (Heading != NO_HEADING); }
        }

        public bool HasDsta
        {
            get { return (DSTA != NO_DSTA); }
        }

        public bool HasDage
        {
            get { return (DAge != NO_DAGE); }
        }

        public bool HasPdop
        {
            get { return (Pdop != NO_XDOP); }
        }

        public bool HasHdop
        {
            get { return (Hdop != NO_XDOP); }
        }

        public bool HasVdop
        {
            get { return (Vdop != NO_XDOP); }
        }

        public bool HasNsat
        {
            get { return (Nsat != NO_NSAT); }
        }

        public bool HasSid
        {
            get { return (Sid != null); }
        }

        public bool HasSidInUse
        {
            get { return (SIdInUse != null); }
        }

        public bool HasEle
        {
            get { return (Ele != null); }
        }

        public bool HasAzi
        {
            get { return (Azi != null); }
        }

        public bool HasSnr
        {
            get { return (Snr != null); }
        }

        public bool HasRcr
        {
            get { return (Rcr != NO_RCR); }
        }

        public bool HasMillisecond
        {
            get { return (Millisecond != NO_MILLISECOND); }
        }

        public bool HasDistance
        {
            get { return (Distance != NO_DISTANCE); }
        }

        /// <summary>
        /// Reads through VoxStr, so a record holding only the log-on marker reports no VOX string.
        /// </summary>
        public bool HasVoxStr
        {
            get { return (VoxStr != null); }
        }

        public bool HasGeoid
        {
            get { return (Geoid != NO_GEOID); }
        }

        /// <summary>
        /// True for any non-zero constraint; see NO_LOGCONSTRAINT.
        /// </summary>
        public bool HasLogDistance
        {
            get { return (LogDistance != NO_LOGCONSTRAINT); }
        }

        public bool HasLogPeriod
        {
            get { return (LogPeriod != NO_LOGCONSTRAINT); }
        }

        public bool HasLogSpeed
        {
            get { return LogSpeed != NO_LOGCONSTRAINT; }
        }

        /// <summary>
        /// Compares which fields are present, never their values, so two data records of the same
        /// layout match. TagUtc, Geoid and RecCount are left out of the comparison.
        /// </summary>
        public bool EqualsFormat(GPSRecord r)
        {
            return this.HasUtc == r.HasUtc &&
                this.HasValid == r.HasValid &&
                this.HasLatitude == r.HasLatitude &&
                this.HasLongitude == r.HasLongitude &&
                this.HasHeight == r.HasHeight &&
                this.HasSpeed == r.HasSpeed &&
                this.HasHeading == r.HasHeading &&
                this.HasDsta == r.HasDsta &&
                this.HasDage == r.HasDage &&
                this.HasPdop == r.HasPdop &&
                this.HasHdop == r.HasHdop &&
                this.HasVdop == r.HasVdop &&
                this.HasNsat == r.HasNsat &&
                this.HasSid == r.HasSid &&
                this.HasSidInUse == r.HasSidInUse &&
                this.HasEle == r.HasEle &&
                this.HasAzi == r.HasAzi &&
                this.HasSnr == r.HasSnr &&
                this.HasRcr == r.HasRcr &&
                this.HasMillisecond == r.HasMillisecond &&
                this.HasDistance == r.HasDistance &&
                this.HasVoxStr == r.HasVoxStr &&
                this.HasLogDistance == r.HasLogDistance &&
                this.HasLogSpeed == r.HasLogSpeed &&
                this.HasLogPeriod == r.HasLogPeriod;
        }

        /// <summary>
        /// Static and shared by every record. When null, LocalDateTime falls back to the system's
        /// local time zone.
        /// </summary>
        public static TimeZoneInfo tzInfo = null;

        public DateTime UTCDateTime
        {
            get
            {
                // The millisecond is placed before the seconds are added. Utc 90 with Millisecond
                // 250 gives 90.25 seconds after the epoch. A stored millisecond outside 0 to 999
                // makes the DateTime constructor throw.
                return (new DateTime(1970, 1, 1, 0, 0, 0, (HasMillisecond ? Millisecond : 0), DateTimeKind.Utc)).AddSeconds(Utc);
            }
            set
            {
                // Splits the value into whole epoch seconds and its millisecond, the same two
                // fields the getter recombines.
                Utc = LoggerLibUtils.GetSecondsSinceEpoch19700101(value);
                Millisecond = value.Millisecond;
            }
        }

        public DateTime LocalDateTime
        {
            get
            {
                // Uses the shared tzInfo when set; otherwise the machine's local time.
                return tzInfo != null ? TimeZoneInfo.ConvertTime(UTCDateTime, tzInfo) : UTCDateTime.ToLocalTime();
            }
        }

        /// <summary>
        /// Same epoch base as UTCDateTime but without a millisecond part.
        /// </summary>
        public DateTime TagDateTime
        {
            get { return (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).AddSeconds(TagUtc); }
        }

        /// <summary>
        /// Writes one field per line for debugging. The DOPs are shown divided by 100, so a stored
        /// Hdop of 125 prints 1.25. Valid and Rcr print as eight hex digits. Heading, satellites,
        /// geoid and distance are not printed.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(100);
            sb.Append("CNT:" + RecCount);
            if (HasUtc)
                sb.AppendFormat("\nUTC:{0}({1})", UTCDateTime, Utc);
            if (HasTagUtc)
                sb.AppendFormat("\nTAGUTC:{0}({1})", TagDateTime, TagUtc);
            if (HasValid)
                sb.Append("\nVALID:" + Valid.ToString("X8"));
            if (HasLatitude)
                sb.Append("\nLAT:" + Latitude);
            if (HasLongitude)
                sb.Append("\nLON:" + Longitude);
            if (HasRcr)
                sb.Append("\nRCR:" + Rcr.ToString("X8"));
            if (HasHeight)
                sb.Append("\nHEIGHT:" + Height);
            if (HasSpeed)
                sb.Append("\nSPEED:" + Speed);
            if (HasHdop)
                sb.Append("\nHDOP:" + (Hdop / 100.0f));
            if (HasVdop)
                sb.Append("\nVDOP:" + (Vdop / 100.0f));
            if (HasPdop)
                sb.Append("\nPDOP:" + (Pdop / 100.0f));
            sb.Append('\n');

            return sb.ToString();
        }

        /// <summary>
        /// Copies r's values unconditionally, absent sentinels included, so unlike
        /// CloneActiveFields a field missing in r becomes missing here. Utc receives r.Utc, while
        /// TagUtc, Rcr, RecCount and the VOX string are left untouched.
        /// </summary>
        public void TagFromRecord(GPSRecord r)
        {
            Utc = r.Utc;
            Valid = r.Valid;

            Latitude = r.Latitude;
            Longitude = r.Longitude;

            Height = r.Height;
            Speed = r.Speed;
            Heading = r.Heading;

            DSTA = r.DSTA;
            DAge = r.DAge;

            Pdop = r.Pdop;
            Hdop = r.Hdop;
            Vdop = r.Vdop;

            Nsat = r.Nsat;

            // When r has no satellite ids, the existing satellite arrays are kept rather than
            // cleared.
            if (r.Sid != null)
            {
                int l = r.Sid.Length;

                Sid = new int[l];
                SIdInUse = new bool[l];
                if (r.Ele != null) Ele = new int[l];
                if (r.Azi != null) Azi = new int[l];
                if (r.Snr != null) Snr = new int[l];
                for (--l; l >= 0; l--)
                {
                    Sid[l] = r.Sid[l];
                    SIdInUse[l] = r.SIdInUse[l];
                    if (r.Ele != null) Ele[l] = r.Ele[l];
                    if (r.Azi != null) Azi[l] = r.Azi[l];
                    if (r.Snr != null) Snr[l] = r.Snr[l];
                }
            }
            Millisecond = r.Millisecond;

            Distance = r.Distance;

            Geoid = r.Geoid;

            LogDistance = r.LogDistance;
            LogPeriod = r.LogPeriod;
            LogSpeed = r.LogSpeed;
        }

        /// <summary>
        /// Passes both records to the geodesy calculator as positions without checking HasPosition.
        /// The azimuth is reduced with the remainder operator, so 360 becomes 0 and a negative
        /// azimuth stays negative.
        /// </summary>
        public float ComputeHeading(GPSRecord destination)
        {
            return (float)(GeodeticCalculator.CalculateGeodeticMeasurement(
                Ellipsoid.WGS84, this, destination).Azimuth % 360);
        }

        /// <summary>
        /// Returns 0 rather than failing when either record lacks a full position, so 0 also means
        /// unknown. An ellipsoidal distance of 1500 m returns 1.5.
        /// </summary>
        public double DistanceKilometers(GPSRecord toPosition)
        {
            var distance = 0.0;
            if (HasPosition && toPosition.HasPosition)
            {
                var calc = GeodeticCalculator.CalculateGeodeticCurve(Ellipsoid.WGS84,
                    this, toPosition);
                distance = calc.EllipsoidalDistance / 1000; // in meters => kilometers
            }

            return distance;
        }
    }
}
