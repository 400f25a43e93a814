using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace LoggerLib.Formats
{
	/// <summary>
	/// Writes GPS records to track text files, starting a new file after a time gap
	/// </summary>
	public class GMAPV3Builder : AbstractGPSOutputBuilder
	{
		private readonly StringBuilder rec = new StringBuilder(1024);

		public string ExtraEndScript;

		public string ExtraHeader;

		private bool IsNewTrack = true;

		private bool firstPoint = true;

		private bool IsWayType;

		private string _ClientId;

		private DateTime time;

		private int pNumber;

		private decimal myOpacity;

		private decimal myWeight;

		/// <summary>
		/// Gap between two records, in minutes, after which a new track file is started
		/// </summary>
		public static double trackSplitTime = 2.0;

		/// <summary>
		/// Summation of distances per individual track segments between start and end
		/// </summary>
		public List<double> trackDistances = new List<double>();

		public string ClientId
		{
			get
			{
				return _ClientId;
			}
			set
			{
				_ClientId = value;
			}
		}

		private string _ApiKey;

		public string ApiKey
		{
			get
			{
				return _ApiKey;
			}
			set
			{
				_ApiKey = value;
			}
		}

		/// <summary>
		/// return true if heading field needs to be written.
		/// </summary>
		/// <returns>true to write the field</returns>
		public bool IsWriteHeadings { get; set; }

		/// <summary>
		/// returns true if the speed is to be written.
		/// </summary>
		/// <returns>true to write the field</returns>
		public bool IsWriteSpeeds { get; set; }

		/// <summary>
		/// return true if the RCR is to be written
		/// </summary>
		/// <returns>true to write the field</returns>
		public bool IsWriteRcr { get; set; }

		/// <summary>
		/// return true if the time is to be written
		/// </summary>
		/// <returns>true to write the field</returns>
		public bool IsWriteTime { get; set; }

		/// <summary>
		/// return true if the units are to be written in imperial units;
		/// false if metric.
		/// </summary>
		/// <returns>true if imperial</returns>
		public bool IsImperialUnits { get; set; }

		private double minlat, maxlat, minlon, maxlon;
		private double trackDistance;
		private double totalDistance;
		private bool isMultipleTrack;

		private GPSRecord previousRecord;

		/// <summary>
		/// This implementation needs a single pass over the data
		/// </summary>
		public GMAPV3Builder()
		{
			this.NumberOfPasses = 1;
		}

		/// <summary>
		/// Initialise variables
		/// </summary>
		/// <see cref="AbstractGPSOutputBuilder"/>
		public override void Initialise()
		{
			base.Initialise();
			this.IsWayType = false;
			this.previousRecord = null;
		}

		/// <summary>
		/// Reset indexes, hinting that a new printing pass
		/// needs to be executed.
		/// </summary>
		/// <returns>true if more passes are needed</returns>
		/// <see cref="AbstractGPSOutputBuilder"/>
		public override bool NextPass()
		{
			base.NextPass();
			if (this.nbrOfPassesToGo > 0)
			{
				this.previousRecord = null;
				this.nbrOfPassesToGo--;
				this.IsWayType = true;
				return true;
			}
			return false;
		}

		private double prevLat;
		private double prevLon;
		int TrackNum = 0;

		/// <summary>
		/// Overriden to reset the bounds at the start of the document.
		/// </summary>
		/// <see cref="AbstractGPSOutputBuilder"/>
		/// <param name="Name">name of the track</param>
		protected override void WriteFileHeader(String Name)
		{
			// 9999 and -9999 lie outside any latitude or longitude.
			this.minlat = 9999;
			this.maxlat = -9999;
			this.minlon = 9999;
			this.maxlon = -9999;
		}

		/// <summary>
		/// Called at the end of the track; writes nothing for this format
		/// </summary>
		protected void WriteDataFooter()
		{
		}

		/// <summary>
		/// Start a new track; nothing to do for this format
		/// </summary>
		public override void StartNewTrack()
		{
		}

		/// <summary>
		/// General utility function that returns the great circle distance
		/// using the Haversine Formula
		/// </summary>
		/// <param name="lat1">the latitude of the first point</param>
		/// <param name="lon1">the longitude of the first point</param>
		/// <param name="lat2">the latitude of the second point</param>
		/// <param name="lon2">the longitude of the second point</param>
		/// <returns>the distance</returns>		
		public static double distFrom(double lat1, double lon1, double lat2, double lon2)
		{
			double earthRadius = 3963.190592; // Radius of earth in Miles
			double dLat = toRadians(lat2 - lat1);
			double dLng = toRadians(lon2 - lon1);
			double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(toRadians(lat1)) * Math.Cos(toRadians(lat2)) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
			double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
			double distance = earthRadius * c;

			// 1609 metres per mile turns miles into metres. One degree of latitude is about 69.17
			// miles, or about 111,300 m.
			int meterConversion = 1609;
			return distance * meterConversion;
		}


		/// <summary>
		/// Convert to radians
		/// </summary>
		/// <param name="degree">the value to be converted</param>
		/// <returns>the value in radians</returns>		
		public static double toRadians(double degree)
		{
			// Pi/180 rounded to ten decimals.
			double oneDegree = 0.0174532925;
			return degree * oneDegree;
		}



		/// <summary>
		/// Write a gps data record
		/// </summary>
		/// <param name="r">the record</param>
		public override void WriteRecord(GPSRecord r)
		{
			// Holds the previous record's time. It is restored below when the position does not
			// change.
			DateTime previousDateTime = this.time;

			this.time = r.LocalDateTime;
			// On the first record, time is still default(DateTime), so delta is huge and the split
			// branch runs as well.
			TimeSpan delta = this.time - previousDateTime;

			// Name pattern MMddyyhhmmsstt uses a 12-hour clock plus an AM/PM designator, so the
			// same clock time in the morning and afternoon gives different names. Latitude and
			// longitude are formatted in the current culture.
			String trackFileName = VariableLibrary.currentDirectory + Path.DirectorySeparatorChar + r.LocalDateTime.ToString("MMddyyhhmmsstt") + "_" + r.Latitude + "_" + r.Longitude + ".txt";

			// The append writer below needs the folder to exist.
			if (!Directory.Exists(VariableLibrary.currentDirectory))
			{
				Directory.CreateDirectory(VariableLibrary.currentDirectory);
			}

			if (VariableLibrary.currentTrackTextFileName == null)
			{
				VariableLibrary.currentTrackTextFileName = trackFileName;
				// FileMode.Create truncates only an existing file of that name to one empty line.
				// A new file is first created by the append writer.
				if (File.Exists(VariableLibrary.currentTrackTextFileName))
				{
					using (var fs = new FileStream(VariableLibrary.currentTrackTextFileName, FileMode.Create)) //Create file
					using (TextWriter txt = new StreamWriter(fs))
					{
						txt.WriteLine("");
					}
				}
			}


			// With trackSplitTime 2.0, records at 10:00:00 and 10:02:00 are exactly 2 minutes
			// apart, so a new file starts.
			if (delta.TotalMinutes >= trackSplitTime)
			{
				// TrackNum also counts the split made on the first record.
				TrackNum = TrackNum + 1;
				VariableLibrary.currentTrackTextFileName = trackFileName;

				if (File.Exists(VariableLibrary.currentTrackTextFileName))
				{
					using (var fs = new FileStream(VariableLibrary.currentTrackTextFileName, FileMode.Create)) //Create file
					using (TextWriter txt = new StreamWriter(fs))
					{
						txt.WriteLine("");
					}
				}
			}

			/*
			 * Only output a line when the coordinates differ from
			 * the previous record, to avoid a huge number of
			 * duplicate lines.
			 */

			if (prevLat != r.Latitude || prevLon != r.Longitude)
			{
				// Reached when latitude or longitude changed. prevLat and prevLon start at 0, so
				// the first record is written unless it lies at 0,0.
				string Lat = r.Latitude.ToString();
				string Long = r.Longitude.ToString();
				string Date = r.LocalDateTime.ToString();
				string Elapsed = "0";
				string kph = r.Speed.ToString();
				string rcr = r.Rcr.ToString();

				//this is the location and date being written to a text file
				using (StreamWriter trackFile = new StreamWriter(VariableLibrary.currentTrackTextFileName, true))
				{
					// Columns are latitude, longitude, local time, a constant 0, Speed and
					// Rcr.
					trackFile.WriteLine(Lat + "," + Long + "," + Date + "," + Elapsed + "," + kph + "," + rcr);
				}
			}
			else
			{
				// A repeated position keeps the last kept time. If the logger holds still from
				// 10:00 to 10:05 and then moves, the gap is 5 minutes and a new file starts.
				this.time = previousDateTime;
			}
			// Updated for every record, including those not written.
			prevLat = r.Latitude;
			prevLon = r.Longitude;
		}
	}
}
