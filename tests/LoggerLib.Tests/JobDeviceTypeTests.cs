using System.Collections.Concurrent;
using System.Linq;
using LoggerLib.Common;
using LoggerLib.MTK;
using LoggerLib.Skytraq;
using LoggerLib.TELDEVIA;
using Xunit;

namespace LoggerLib.Tests
{
    public class JobDeviceTypeTests
    {
        [Fact]
        public void TeldeviaModelUserIdAndNewName()
        {
            using (var link = new LoggerLink("teldevia", LoggerLink.Image(100)))
            {
                var changed = new BlockingCollection<string>();
                MTKModel model = (MTKModel) link.Context.deviceModel;
                model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                link.Context.execute(new TELDEVIAGetModelID());
                link.Context.execute(new TELDEVIAGetUserID());

                LoggerLink.WaitFor(() => link.Context.cmdQueue.OutstandingCount == 0, "the answers", 2);
                Assert.Equal(link.Logger.TeldeviaModel, model.device);
                Assert.Equal("LOGGER", link.Context.GetProperty("device-name"));
                Assert.Contains(MTKProperty.DATA_DEVICE_NAME.ToString(), changed);

                link.Context.execute(new TELDEVIAActionCommand(ActionCommandType.SET_DEVICE_NAME, "TRIP"));
                LoggerLink.WaitFor(() => link.Context.cmdQueue.OutstandingCount == 0, "the name written", 2);
                Assert.Equal("TRIP", link.Logger.DeviceName);
                link.Context.execute(new TELDEVIARequestDataCommand(MTKProperty.DATA_DEVICE_NAME));
                LoggerLink.WaitFor(() => "TRIP".Equals(link.Context.GetProperty("device-name")), "the new name read back");
            }
        }

        [Fact]
        public void SkytraqCommandsStatusAndDownload()
        {
            using (var link = new LoggerLink("skytraq6", LoggerLink.Image(5000)))
            {
                var model = (SkytraqVenus6Model) link.Context.deviceModel;
                link.Context.execute(new SkytraqCmdRestart());
                link.Context.execute(new SkytraqCmdQueryDatum());
                link.Context.execute(new SkytraqCmdSetLogConditions(3600, 5, 1000, 10, 200, 1, true));
                link.Context.execute(new SkytraqCmdSetBaudRate(9600));
                link.Context.execute(new SkytraqCmdGetLogStatus());

                LoggerLink.WaitFor(() => link.Context.cmdQueue.OutstandingCount == 0 && model.memSize != 0, "the answers", 2);
                // One message ID per command, in the order the commands were executed.
                Assert.Equal(new byte[] {0x01, 0x2D, 0x18, 0x05, 0x17}, link.Logger.ReceivedIds);
                Assert.Equal(9600, link.Connection.Speed);
                Assert.Equal(9600, link.Logger.LineSpeed);
                Assert.Equal(5000, model.memUsed);
                Assert.Equal(256 * 4096, model.memSize);
                Assert.Equal(3600, model.MaxTime);
                Assert.Equal(1, model.MinSpeed);
                Assert.True(model.IsDataLogEnabled);

                // At 9600 baud a sector takes longer than the three seconds an answer is awaited.
                var stream = new MemoryStreamAlwaysOpen();
                model.initLogDownload(stream, 0, model.memUsed - 1, 4096, false);
                link.WaitForEvent(GpsEvent.LOG_DOWNLOAD_SUCCESS);
                Assert.Equal(GpsEvent.LOG_DOWNLOAD_DONE, link.Events.Take());
                Assert.Equal(link.Logger.Memory.Take(2 * 4096), stream.ToArray());
                Assert.Equal(2, link.Logger.ReceivedIds.Count(id => id == 0x1D));

                // Without a stream the sector is read all the same, and the download ends.
                model.initLogDownload(null, 0, 4095, 4096, false);
                // Only one sector, 0 to 4095, is requested, so the count of 0x1D reads goes from
                // two to three.
                LoggerLink.WaitFor(() => link.Events.Contains(GpsEvent.LOG_DOWNLOAD_SUCCESS), "the download without a stream", 20);
                Assert.Equal(3, link.Logger.ReceivedIds.Count(id => id == 0x1D));
            }
        }
    }
}
