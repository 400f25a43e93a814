/*
 * Reuses the MTK controller's queueing and polling, replacing only the data-request command
 * enqueued for each polled property.
 */
using LoggerLib.MTK;

namespace LoggerLib.TELDEVIA
{
    public class TELDEVIAController
            : MTKController
    {
        private DeviceContext dc;

        public TELDEVIAController(DeviceContext context)
            : base(context)
        {
            this.dc = context;
        }

        protected override void addRequestForData(MTKProperty dataType)
        {
            dc.cmdQueue.Enqueue(new TELDEVIARequestDataCommand(dataType));
        }
    }
}
