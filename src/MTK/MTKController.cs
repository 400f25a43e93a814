/*
 * Controller for MTK devices, driven by the context's timer. execute only enqueues commands. Each
 * run tick first lets the model's log download handler work, then checks one MTKProperty for a
 * needed data request, moving on to the next property on every tick.
 */
using System;

namespace LoggerLib.MTK
{
    public class MTKController
            : DeviceController
    {
        private readonly DeviceContext dc;

        public MTKController(DeviceContext context)
        {
            this.dc = context;
        }

        public void execute(DeviceCommand cmd)
        {
            dc.cmdQueue.Enqueue(cmd);
        }

        private void setDataNeeded(MTKProperty dataType)
        {
            if (dc.sp != null && dc.sp.IsConnected)
            {
                DateTime now = DateTime.Now;
                // A request is queued only while the port is open and the model reports the value
                // as due at the current time.
                if (mtkM.isDataNeedsRequest(now, dataType))
                {
                    addRequestForData(dataType);
                }
            }
            if (LoggerLibUtils.IsDebug && LoggerLibUtils.DebugLevel >= 3)
            {
                LoggerLibUtils.debugInfo(string.Format("Data request of {0} skipped", dataType), null);
            }
        }

        protected virtual void addRequestForData(MTKProperty dataType)
        {
            dc.cmdQueue.Enqueue(new MTKRequestDataCommand(dataType));
        }

        private MTKProperty nextValueToCheck;

        private void checkNextAvailable()
        {
            MTKProperty v = nextValueToCheck;

            setDataNeeded(v);

            // Steps through the enum's underlying values and wraps from DATA_LATITUDE back to
            // DATA_NONE, so each value is revisited once per full cycle of 20 ms ticks.
            v = v + 1;
            if (v > MTKProperty.DATA_LATITUDE)
            {
                v = MTKProperty.DATA_NONE;
            }
            nextValueToCheck = v;
        }

        private MTKModel mtkM
        {
            get { return (MTKModel)dc.deviceModel; }
        }

        public void run()
        {
            if (dc.deviceModel is MTKModel && mtkM.mtkLogHandler != null)
            {
                mtkM.mtkLogHandler.run();
            }

            checkNextAvailable();
        }
    }
}
