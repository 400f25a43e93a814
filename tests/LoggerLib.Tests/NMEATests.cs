/*
 * Tests the NMEA side of the library: a transystem context on a MemoryConnection writes and reads
 * sentences, and the GPRMC and GPGGA analysers fill GPSRecord fields. NewContext routes decoded
 * packets into a BlockingCollection, NextSentence takes from it with a timeout, Sentence builds
 * the exact text expected on the line, and Fields splits a body into the NMEAData the analysers
 * take.
 */
using System.Collections.Concurrent;
using LoggerLib.NMEA;
using Xunit;

namespace LoggerLib.Tests
{
    public class NMEATests
    {
        /// <summary>
        /// A transystem context on a connection in memory, with every packet it decodes.
        /// </summary>
        internal static DeviceContext NewContext(MemoryConnection connection, BlockingCollection<object> packets)
        {
            DeviceContext dc = DeviceContextFactory.GetNewDeviceContext(DeviceContext.DEVICE_TYPE_TRANSYSTEM, null);
            connection.Connect();
            dc.sp = connection;
            // Every packet the context decodes lands in the collection the test takes from.
            dc.RcvdDataPacketEvent += (s, e) => packets.Add(e.Packet);
            return dc;
        }

        /// <summary>
        /// The sentence as it goes on the line, with its checksum.
        /// </summary>
        internal static string Sentence(string body)
        {
            int checksum = 0;
            foreach (char c in body)
            {
                // The checksum XORs each character of the body; for PMTK182,2,8 that gives 0x33,
                // written as two upper-case hex digits.
                checksum ^= c;
            }
            return "$" + body + "*" + checksum.ToString("X2") + "\r\n";
        }

        internal static NMEAData Fields(string sentence)
        {
            var data = new NMEAData();
            // Fields get no $, checksum or line end, only the comma-separated body.
            data.AddRange(sentence.Split(','));
            return data;
        }

        /// <summary>
        /// The next sentence; a dropped sentence gives no packet.
        /// </summary>
        private static string NextSentence(BlockingCollection<object> packets)
        {
            object packet;
            // A sentence the reader drops leaves nothing to take, so after two seconds this gives
            // null and the comparison fails.
            return packets.TryTake(out packet, 2000) ? packet.ToString() : null;
        }

        [Fact]
        public void SentenceWrittenIsDecodedBack()
        {
            var connection = new MemoryConnection();
            var packets = new BlockingCollection<object>();
            using (NewContext(connection, packets))
            {
                NMEAWriter.sendPacket(connection, "PMTK182,2,8");
                Assert.Equal("$PMTK182,2,8*33\r\n", connection.WrittenText);

                // The written bytes go back in as if the logger had sent them, so the writer's
                // framing is checked by the reader.
                connection.Receive(connection.Written.ToArray());
                object packet;
                Assert.True(packets.TryTake(out packet, 2000));
                Assert.Equal(new[] {"PMTK182", "2", "8"}, (NMEAData) packet);
            }
        }

        [Fact]
        public void ReaderSkipsJunkAndDropsBadSentences()
        {
            var connection = new MemoryConnection();
            var packets = new BlockingCollection<object>();
            using (NewContext(connection, packets))
            {
                connection.Receive("\x01junk" + Sentence("PTEST,1"));
                Assert.Equal("PTEST,1", NextSentence(packets));

                // The wrong checksum 00 drops PTEST,2 but not the sentence after it, and a
                // sentence with no checksum at all, below, is taken.
                connection.Receive("$PTEST,2*00\r\n" + Sentence("PTEST,3"));
                Assert.Equal("PTEST,3", NextSentence(packets));

                connection.Receive("$PTEST,4\r\n");
                Assert.Equal("PTEST,4", NextSentence(packets));

                connection.Receive(Sentence("PTEST," + new string('A', 4351)));
                // The packet's text is the body, so taking away the six characters of PTEST,
                // leaves 4351 As; one more A, below, gets the sentence dropped.
                Assert.Equal(4351, NextSentence(packets).Length - 6);

                // Sent apart: the next sentence must come in a later read.
                connection.Receive(Sentence("PTEST," + new string('A', 4352)));
                connection.Receive(Sentence("PTEST,5"));
                Assert.Equal("PTEST,5", NextSentence(packets));
            }
        }

        [Fact]
        public void GprmcFieldsFillTheRecord()
        {
            var r = new GPSRecord();
            // 123519.5 and 230394 give 12:35:19.500 on 23 March 1994; 4807.038 is 48 degrees 7.038
            // minutes, 48.1173; W makes the longitude negative; 10 knots is 18.52 km/h.
            int found = NMEAUtils.analyzeGPRMC(Fields("GPRMC,123519.5,A,4807.038,N,01131.000,W,10,84.4,230394,003.1,W"), r);
            Assert.Equal(1 | 4 | 8 | 32 | 64 | 262144, found);
            Assert.Equal(new System.DateTime(1994, 3, 23, 12, 35, 19, 500, System.DateTimeKind.Utc), r.UTCDateTime);
            Assert.Equal(48.1173, r.Latitude, 6);
            Assert.Equal(-(11 + 31 / 60.0), r.Longitude, 6);
            Assert.Equal(18.52f, r.Speed, 4);
            Assert.Equal(84.4f, r.Heading);

            // A bad heading and an empty longitude leave the other fields set; 05 is 2005.
            r = new GPSRecord();
            found = NMEAUtils.analyzeGPRMC(Fields("GPRMC,000001,A,4807.038,S,,E,,x,150105,,"), r);
            Assert.Equal(1 | 4, found);
            Assert.Equal(new System.DateTime(2005, 1, 15, 0, 0, 1, System.DateTimeKind.Utc), r.UTCDateTime);
            Assert.Equal(-48.1173, r.Latitude, 6);
            Assert.False(r.HasLongitude || r.HasHeading || r.HasSpeed);

            var model = new DeviceModel();
            Assert.True(model.analyseNMEA(Fields("GPRMC,123519,A,4807.038,N,01131.000,E,,,230394,,")));
            Assert.Equal(11 + 31 / 60.0, model.gpsPos.Longitude, 6);
            Assert.False(model.analyseNMEA(Fields("PMTK001,101,3")));
        }

        [Fact]
        public void GpggaFieldsFillTheRecord()
        {
            var r = new GPSRecord {Utc = 2 * 86400 + 500, Nsat = 9};
            // The record already holds a day and a satellite count: the analyser keeps Utc's day
            // and replaces its time of day, and puts the 08 into Nsat's high byte beside the old
            // 9.
            int found = NMEAUtils.analyzeGPGGA(Fields("GPGGA,123519.25,4807.038,N,01131.000,E,1,08,1.25,545.4,M,46.9,M,2,0031"), r);
            Assert.Equal(1 | 2 | 4 | 8 | 16 | 128 | 256 | 1024 | 4096 | 262144, found);
            Assert.Equal(2 * 86400 + 12 * 3600 + 35 * 60 + 19, r.Utc);
            Assert.Equal(250, r.Millisecond);
            Assert.Equal(11 + 31 / 60.0, r.Longitude, 6);
            Assert.Equal(2, r.Valid);
            Assert.Equal(0x0809, r.Nsat);
            // HDOP 1.25 is kept as 125, and Height adds the geoid separation of 46.9 to the
            // altitude of 545.4.
            Assert.Equal(125, r.Hdop);
            Assert.Equal(545.4f + 46.9f, r.Height, 3);
            Assert.Equal(46.9f, r.Geoid);
            Assert.Equal(2, r.DAge);
            Assert.Equal(31, r.DSTA);

            r = new GPSRecord();
            // With the time and longitude empty, the latitude is still filled, fix quality 0 gives
            // Valid 1 where 1 gave 2, and no longitude is set.
            found = NMEAUtils.analyzeGPGGA(Fields("GPGGA,,4807.038,S,,,0,,,,,,"), r);
            Assert.Equal(2 | 4, found);
            Assert.Equal(-48.1173, r.Latitude, 6);
            Assert.Equal(1, r.Valid);
            Assert.False(r.HasLongitude);
        }
    }
}
