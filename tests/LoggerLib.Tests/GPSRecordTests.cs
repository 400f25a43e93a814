/*
 * Checks GPSRecord's arithmetic. The log format bits survive a round trip through a record,
 * distance and heading between a known pair of points match to six and three decimals, and merging
 * copies only the fields a record holds.
 */
using Xunit;

namespace LoggerLib.Tests
{
    public class GPSRecordTests
    {
        [Fact]
        public void LogFormatRoundTrip()
        {
            // All twenty format bits set are expected to come back unchanged.
            Assert.Equal(0xFFFFFu, GPSRecord.getLogFormatRecord(0xFFFFF).getLogFormat());
        }

        [Fact]
        public void DistanceAndHeadingBetweenKnownPoints()
        {
            // Flinders Peak to Buninyong: 54972.271 m at 306 deg 52' 05.37".
            var from = new GPSRecord {Latitude = -(37 + 57 / 60.0 + 3.72030 / 3600), Longitude = 144 + 25 / 60.0 + 29.52440 / 3600};
            var to = new GPSRecord {Latitude = -(37 + 39 / 60.0 + 10.15610 / 3600), Longitude = 143 + 55 / 60.0 + 35.38390 / 3600};
            Assert.Equal(54.972271, from.DistanceKilometers(to), 6);
            Assert.Equal(306 + 52 / 60.0 + 5.37 / 3600, from.ComputeHeading(to), 3);
            // A record with no position gives a distance of 0 and does not throw.
            Assert.Equal(0, from.DistanceKilometers(new GPSRecord()));
        }

        [Fact]
        public void MergeAndCommonFormat()
        {
            var a = new GPSRecord {Utc = 100, Latitude = 1, Hdop = 5};
            var b = new GPSRecord {Latitude = 2, Speed = 3, Sid = new[] {7}, SIdInUse = new[] {true}};
            a.CloneActiveFields(b);
            Assert.Equal(100, a.Utc);
            Assert.Equal(2, a.Latitude);
            Assert.Equal(3f, a.Speed);
            Assert.Equal(5, a.Hdop);
            // The satellite array is copied, so a later change to b does not reach a.
            b.Sid[0] = 8;
            Assert.Equal(new[] {7}, a.Sid);
            Assert.Equal(new[] {true}, a.SIdInUse);
            Assert.False(a.HasLongitude);

            // The common format keeps only the fields that both records hold; a record whose Sid
            // array is empty is expected not to match it, so an empty array does not count as the
            // satellite field.
            GPSRecord common = GPSRecord.getCommonFormat(a, b);
            Assert.Equal(LoggerConstants.LOCOSYS_LOG_LATITUDE | LoggerConstants.LOCOSYS_LOG_SPEED | LoggerConstants.LOCOSYS_LOG_SID,
                common.getLogFormat());
            Assert.True(common.EqualsFormat(b));
            Assert.False(common.EqualsFormat(a));
            Assert.False(common.EqualsFormat(new GPSRecord {Latitude = 2, Speed = 3, Sid = new int[0]}));
        }
    }
}
