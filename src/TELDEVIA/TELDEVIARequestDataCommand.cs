using LoggerLib.MTK;

namespace LoggerLib.TELDEVIA
{
    /// <summary>
    /// The device name is the TELDEVIA user id; every other property is asked as on MTK.
    /// </summary>
    public class TELDEVIARequestDataCommand : MTKRequestDataCommand
    {
        public TELDEVIARequestDataCommand(MTKProperty property)
            : base(property)
        {
        }

        public override void execute(DeviceContext context)
        {
            if (property == MTKProperty.DATA_DEVICE_NAME)
            {
                new TELDEVIAGetUserID().execute(context);
            }
            else
            {
                base.execute(context);
            }
        }
    }
}
