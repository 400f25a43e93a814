namespace LoggerLib.Skytraq
{
    public class SkytraqVenus6DeviceContext
            : DeviceContext
    {
        public SkytraqVenus6DeviceContext(string deviceType, string deviceReference)
                : base(deviceType, deviceReference)
        {
            state = new SkytraqBinReaderState();
            deviceModel = new SkytraqVenus6Model(this);
            deviceController = new SkytraqController(this);
        }

        /// <summary>
        /// Queues the commands, and keeps a log download going: while one is ongoing and nothing
        /// is outstanding, the next sectors are requested, also after a request timed out.
        /// </summary>
        private class SkytraqController : DeviceController
        {
            private readonly DeviceContext dc;

            public SkytraqController(DeviceContext dc)
            {
                this.dc = dc;
            }

            public void execute(DeviceCommand cmd)
            {
                dc.cmdQueue.Enqueue(cmd);
            }

            public void run()
            {
                SkytraqVenus6Model model = (SkytraqVenus6Model) dc.deviceModel;
                if (model.IsLogDownloadOngoing && dc.cmdQueue.OutstandingCount == 0)
                {
                    model.requestLogData();
                }
            }
        }
    }
}
