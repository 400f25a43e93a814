using LoggerLib.Cmds;

namespace LoggerLib.MTK
{
    class MTKPropertyChangedCommand : DeviceCommand
    {
        MTKProperty property;

        public MTKPropertyChangedCommand(MTKProperty property)
        {
            this.property = property;
        }
        /// <summary>
        /// Assumes the context's deviceModel is an MTKModel; any other model throws
        /// InvalidCastException.
        /// </summary>
        public override void execute(DeviceContext context)
        {
            ((MTKModel)context.deviceModel).setChanged(property);
        }



    }
}
