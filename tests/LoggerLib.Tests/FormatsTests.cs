/*
 * Tests the track output side of the library: the static defaults of VariableLibrary, the change
 * reports of the map builder's properties, the text files the builder writes into the current
 * folder, and how the position array decoder hands records, track breaks and the end to a file
 * converter. The file test changes the static time zone and the current culture, and restores both
 * in finally because other tests read the same values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using LoggerLib.Formats;
using Xunit;

namespace LoggerLib.Tests
{
    public class FormatsTests
    {
        /// <summary>
        /// Records each converter call as a short string ("r" plus the record's Utc, "new", "stop",
        /// "end") and keeps the field template it is given, so a test can check the order of calls;
        /// OnRecord lets a test act in the middle of a conversion.
        /// </summary>
        private class RecordingFile : GPSFileConverterInterface
        {
            public readonly List<string> Calls = new List<string>();
            public Action<GPSRecord> OnRecord = r => { };
            public GPSRecord Fields;

            public void addListener(EventHandler<ProgressEventArgs> progressListener) { }
            public void removeListener(EventHandler<ProgressEventArgs> progressListener) { }
            public void writeLogFmtHeader(GPSRecord fmt) { }
            public bool needPassToFindFieldsActivatedInLog() { return false; }
            public void setActiveFileFields(GPSRecord activeFileFieldsFormat) { Fields = activeFileFieldsFormat; }
            public bool NextPass() { return false; }
            public void Stop() { Calls.Add("stop"); }
            public void NewTrack() { Calls.Add("new"); }
            public void FinaliseFile() { Calls.Add("end"); }

            public void addLogRecord(GPSRecord r)
            {
                Calls.Add("r" + r.Utc);
                OnRecord(r);
            }
        }

        private static GPSRecord At(int utc, double latitude = 48, double longitude = 11)
        {
            return new GPSRecord {Utc = utc, Latitude = latitude, Longitude = longitude};
        }

        [Fact]
        public void VariableLibraryDefaults()
        {
            // Zero reads back as a default, 0.75 for opacity and 3 for weight, while a non-zero
            // value reads back as it was set.
            VariableLibrary.Opacity = 0;
            VariableLibrary.Weight = 0;
            Assert.Equal(0.75m, VariableLibrary.Opacity);
            Assert.Equal(3m, VariableLibrary.Weight);
            VariableLibrary.Opacity = 0.5m;
            Assert.Equal(0.5m, VariableLibrary.Opacity);
            VariableLibrary.Opacity = 0;

            // A colour name is expected to read back as the hex string the library maps it to.
            VariableLibrary.Color = "Light Red";
            Assert.Equal("#AF1E2D", VariableLibrary.Color);
            VariableLibrary.Color = "Gold";
            Assert.Equal("#AADD00", VariableLibrary.Color);
            VariableLibrary.Color = "green";
            Assert.Equal("#0000FF", VariableLibrary.Color);
            VariableLibrary.Color = null;
        }

        [Fact]
        public void BuilderPropertyChangesAreReported()
        {
            var builder = new GMAPV3Builder();
            var changes = new List<string>();
            builder.PropertyChanged += (s, e) => changes.Add(e.PropertyName);
            builder.SetProperty("weight", 2);
            builder.SetProperty("weight", 2);
            // These four sets raise three change reports; the last value, 4, is the one that reads
            // back, and color, which has no value, throws.
            builder.SetProperty("weight", null);
            builder.SetProperty("weight", 4);
            Assert.Equal(new[] {"weight", "weight", "weight"}, changes);
            Assert.Equal(4, builder.GetProperty("weight"));
            Assert.Throws<LoggerException>(() => builder.GetProperty("color"));
        }

        [Fact]
        public void TrackFilesGoIntoTheFolderAndSplitAfterAGap()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            TimeZoneInfo zone = GPSRecord.tzInfo;
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // UTC and the invariant culture make the file names and the decimal points in the
                // lines the same on every machine.
                GPSRecord.tzInfo = TimeZoneInfo.Utc;
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                VariableLibrary.CurrentDirectory = folder;
                VariableLibrary.currentTrackTextFileName = null;
                var builder = new GMAPV3Builder();
                builder.Initialise();
                // 2026-12-14 10:00:00 UTC.
                int start = (int) (new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Utc) - DateTime.UnixEpoch).TotalSeconds;
                // Records 10 s apart stay in one file, but the 110 s between start + 20 and start
                // + 130 splits the track; the second file is named from that record, 130 s after
                // 10:00:00, which gives its 100210 part.
                builder.addLogRecord(At(start, 48.1, 11.5));
                builder.addLogRecord(At(start + 10, 48.2, 11.6));
                // This record repeats the previous position, and the first file is expected to
                // hold only two lines, so it is not written again.
                builder.addLogRecord(At(start + 20, 48.2, 11.6));
                builder.addLogRecord(At(start + 130, 48.3, 11.7));
                builder.addLogRecord(At(start + 140, 48.3, 11.8));

                string[] files = Directory.GetFiles(folder);
                Array.Sort(files, StringComparer.Ordinal);
                // Each name is the time of the file's first record followed by that record's
                // latitude and longitude.
                Assert.Equal(new[] {"121426100000AM_48.1_11.5.txt", "121426100210AM_48.3_11.7.txt"}, Array.ConvertAll(files, Path.GetFileName));
                string[] first = File.ReadAllLines(files[0]);
                Assert.Equal(2, first.Length);
                Assert.StartsWith("48.1,11.5,", first[0]);
                Assert.StartsWith("48.2,11.6,", first[1]);
                string[] second = File.ReadAllLines(files[1]);
                Assert.Equal(2, second.Length);
                Assert.StartsWith("48.3,11.7,", second[0]);
                Assert.StartsWith("48.3,11.8,", second[1]);
            }
            finally
            {
                GPSRecord.tzInfo = zone;
                CultureInfo.CurrentCulture = culture;
                VariableLibrary.currentTrackTextFileName = null;
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void PositionArraysReachTheBuilder()
        {
            var file = new RecordingFile();
            var decoder = new PositionArrayDecoder
            {
                Track = new List<GPSRecord> {At(1)},
                Tracks = new[] {new List<GPSRecord> {At(2)}, new List<GPSRecord> {At(3), At(4)}}
            };
            // Track comes first and runs on into the first list of Tracks without a break; "new"
            // appears only between the lists of Tracks, and "end" closes the file.
            decoder.toGPSFile(null, file);
            Assert.Equal(new[] {"r1", "r2", "new", "r3", "r4", "end"}, file.Calls);
            // The fields the records hold, not the decoder's template with its speed.
            Assert.True(file.Fields.HasLatitude && !file.Fields.HasSpeed);

            file = new RecordingFile();
            decoder = new PositionArrayDecoder {Tracks = new[] {new List<GPSRecord> {At(1), At(2)}, new List<GPSRecord> {At(3)}}};
            // Stopping inside the first record's call ends the conversion: later records, even
            // those of the next track, never arrive, yet Stop is called and FinaliseFile still
            // comes last.
            file.OnRecord = r => decoder.StopConversion();
            decoder.toGPSFile(null, file);
            Assert.DoesNotContain("r2", file.Calls);
            Assert.DoesNotContain("r3", file.Calls);
            Assert.Contains("stop", file.Calls);
            Assert.Equal("end", file.Calls[file.Calls.Count - 1]);
        }
    }
}
