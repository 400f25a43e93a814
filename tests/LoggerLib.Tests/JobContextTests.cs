using System;
using System.Collections.Concurrent;
using System.Linq;
using LoggerLib.MTK;
using LoggerLib.NMEA;
using LoggerLib.Skytraq;
using LoggerLib.TELDEVIA;
using Xunit;

namespace LoggerLib.Tests
{
    public class JobContextTests
    {
        [Fact]
        public void ContextPerTypeAndReference()
        {
            string reference = Guid.NewGuid().ToString();
            using (DeviceContext mtk = DeviceContextFactory.GetNewDeviceContext("transystem", reference))
            using (DeviceContext teldevia = DeviceContextFactory.GetNewDeviceContext("teldevia", null))
            using (DeviceContext skytraq = DeviceContextFactory.GetNewDeviceContext("skytraq6", null))
            {
                Assert.IsType<MTKDeviceContext>(mtk);
                Assert.IsType<TELDEVIAModel>(teldevia.deviceModel);
                Assert.IsType<SkytraqVenus6Model>(skytraq.deviceModel);
                // A reference keeps its context, and asking with that reference for another type
                // fails with a message that names the type the reference holds.
                Assert.Same(mtk, DeviceContextFactory.GetNewDeviceContext("transystem", reference));
                Assert.Same(mtk, DeviceContextFactory.GetDeviceContext(reference));
                Assert.Contains("transystem", Assert.Throws<LoggerException>(() => DeviceContextFactory.GetNewDeviceContext("skytraq6", reference)).Message);
                Assert.Throws<LoggerException>(() => DeviceContextFactory.GetNewDeviceContext("garmin", null));
            }
        }

        [Fact]
        public void SentencesAndParametersFromTheLogger()
        {
            var packets = new BlockingCollection<NMEAData>();
            var changed = new BlockingCollection<string>();
            using (var link = new LoggerLink("transystem", LoggerLink.Image(100), new[] {"$GPGSV,1,1,01,29,82,238,33*40"}))
            {
                link.Context.RcvdDataPacketEvent += (s, e) => packets.Add((NMEAData) e.Packet);
                link.Context.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                link.Context.execute(new MTKRequestDataCommand(MTKProperty.DATA_LOG_FORMAT));

                // A packet's ToString is the sentence without its leading $ and its checksum.
                LoggerLink.WaitFor(() => packets.Any(p => p.ToString() == "GPGSV,1,1,01,29,82,238,33")
                                         && packets.Any(p => p.ToString() == "PMTK182,3,2,0000003F"), "the logger's sentences");
                Assert.Contains("log-format", changed);
                Assert.Equal(0x3F, link.Context.GetProperty("log-format"));
            }
        }

        [Fact]
        public void PositionFromTheLogger()
        {
            string[] nmea =
            {
                "$GPGGA,123519.250,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*5E",
                "$GPRMC,123520.500,A,4807.040,S,01131.010,W,022.4,084.4,230394,003.1,W*7A"
            };
            using (var link = new LoggerLink("transystem", LoggerLink.Image(100), nmea))
            {
                GPSRecord position = link.Context.deviceModel.gpsPos;
                link.Context.execute(new MTKActionCommand(Common.ActionCommandType.HOTSTART));

                // Speed comes from the GPRMC, the second sentence, so once it is set both
                // sentences have been decoded.
                LoggerLink.WaitFor(() => position.HasSpeed, "GPRMC");
                // Height adds the geoid separation, 46.9, to the altitude, 545.4.
                Assert.Equal(545.4f + 46.9f, position.Height, 3);
                Assert.Equal(2, position.Valid);
                Assert.Equal(new DateTime(1994, 3, 23, 12, 35, 20, 500, DateTimeKind.Utc), position.UTCDateTime);
                // The RMC's S and W make both coordinates negative, replacing the values from the
                // GGA's N and E, and its speed in knots becomes km/h by the factor 1.852.
                Assert.Equal(-(48 + 7.040 / 60), position.Latitude, 9);
                Assert.Equal(-(11 + 31.010 / 60), position.Longitude, 9);
                Assert.Equal(22.4f * 1.852f, position.Speed, 3);
            }
        }
    }
}
