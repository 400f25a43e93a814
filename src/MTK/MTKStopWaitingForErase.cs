using LoggerLib.MTK;

namespace LoggerLib.MTK
{
    /// <summary>
    /// MTKStopWaitingForErase
    /// This command is invoked from the ui to unlock the waiting for erase action
    /// thread. It executes immediately and sets the flag IsStopErase in the device Model.
    /// </summary>
    public class MTKStopWaitingForErase : DeviceCommand
    {
        public MTKStopWaitingForErase()
        {
            IsImmediate = true;
        }

        /// <summary>
        /// Valid only when the device model is an MTKModel or a subclass. Otherwise the as-cast
        /// yields null and this throws.
        /// </summary>
        public override void execute(DeviceContext context)
        {
            (context.deviceModel as MTKModel).IsStopErase = true;
        }
    }
}
