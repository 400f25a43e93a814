/*
 * Feeds GPS records already held in memory, one Track and/or a sequence of Tracks, into a GPS file
 * writer. toGPSFile repeats parseFile for as long as the writer's NextPass returns true. Each pass
 * rebuilds the active-field template from every record and hands it to the writer before sending
 * any record. Records then go out in order, Track first and then each entry of Tracks.
 * IsStopRequested ends the loops early, and StopConversion also stops the writer kept in
 * currentGpsFile.
 */
using System.Collections.Generic;
using System.IO;

namespace LoggerLib.Formats
{
    /// <summary>
    /// Class for decoding
    /// </summary>
    class PositionArrayDecoder : GPSLogConverterInterface
    {
        //Template for native output values
        private GPSRecord activeFileFields = new GPSRecord()
        {
            Latitude = 0.0d,
            Longitude = 0.0d,
            Utc = 5000,
            RecCount = 1,
            Speed = 10.0f,
        };
        /// <summary>
        /// Set by toGPSFile so that StopConversion can reach the writer; it stays null until
        /// toGPSFile has run.
        /// </summary>
        GPSFileConverterInterface currentGpsFile;
        #region Input output
        public IEnumerable<List<GPSRecord>> Tracks { get; set; }
        public List<GPSRecord> Track { get; set; }
        #endregion Input output

        private void parseTrack(GPSFileConverterInterface gpsFile, List<GPSRecord> track)
        {
            foreach (GPSRecord newRecord in track)
            {
                if (IsStopRequested) break;
                gpsFile.addLogRecord(newRecord);
            }
        }


        public override void parseFile(object file, GPSFileConverterInterface gpsFile)
        {
            updateActiveFields();
            gpsFile.setActiveFileFields(activeFileFields);
            // Track's records are sent before any of Tracks, with no NewTrack between them.
            if (Track != null)
            {
                parseTrack(gpsFile, Track);
            }
            // The flag makes NewTrack run only between consecutive entries of Tracks: with three
            // entries it is called twice, before the second and the third.
            var first = true;
            if (Tracks != null)
            {
                foreach (var track in Tracks)
                {
                    if (IsStopRequested) break;
                    if (!first)
                    {
                        gpsFile.NewTrack();
                    }
                    first = false;
                    parseTrack(gpsFile, track);
                }
            }
        }

        /// <summary>
        /// Folds each record into the template through CloneActiveFields, one after another; an
        /// empty list leaves the template unchanged.
        /// </summary>
        private void updateActiveFields(List<GPSRecord> track)
        {
            foreach (GPSRecord newRecord in track)
            {
                activeFileFields.CloneActiveFields(newRecord);
            }
        }

        private void updateActiveFields()
        {
            // Starts from a new record on every call, so fields gathered on an earlier pass do not
            // carry over and the initializer values are replaced. parseFile hands the new record to
            // the writer.
            activeFileFields = new GPSRecord();
            if (Track != null)
            {
                updateActiveFields(Track);
            }
            if (Tracks != null)
            {
                foreach (var track in Tracks)
                {
                    if (IsStopRequested) break;
                    updateActiveFields(track);
                }
            }
        }

        public override void toGPSFile(Stream mFile, GPSFileConverterInterface gpsFile)
        {
            currentGpsFile = gpsFile;
            // Every pass resends the same records, because parseFile reads only Track and Tracks.
            do
            {
                parseFile(mFile, gpsFile);
            } while (gpsFile.NextPass());
            // Stop is called before FinaliseFile, so the file is finalised both after a stop and
            // after a normal finish.
            if (IsStopRequested)
            {
                gpsFile.Stop();
            }
            gpsFile.FinaliseFile();
        }

        public override void StopConversion()
        {
            base.StopConversion();
            // Before toGPSFile has run there is no writer to stop, and only the base stop takes
            // effect.
            if (null != currentGpsFile)
            {
                currentGpsFile.Stop();
            }
        }

    }
}
