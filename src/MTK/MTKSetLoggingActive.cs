/*
 * Sends the NMEA command that starts or stops logging, then records the new logging state on the
 * MTK device model.
 */
using LoggerLib.Cmds;
using LoggerLib.NMEA;
namespace LoggerLib.MTK
{
    public class MTKSetLoggingActive : MacroCommand
    {
        private bool active;

        public MTKSetLoggingActive(bool active = true)
        {
            this.active = active;
            if (this.active)
            {
                Add(new NMEACommand("PMTK" + 182 + "," + 4, true));
            }
            else
            {
                Add(new NMEACommand("PMTK" + 182 + "," + 5, true));
            }
        }

        public override void execute(DeviceContext context)
        {
            // The model's logging flag is set only after base.execute returns, so it follows the
            // command that was sent.
            base.execute(context);
            ((MTKModel)context.deviceModel).setLoggingActive(active);
        }

    }
}
