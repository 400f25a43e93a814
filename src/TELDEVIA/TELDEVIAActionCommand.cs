using LoggerLib.MTK;
using LoggerLib.Common;
using LoggerLib.Cmds;

namespace LoggerLib.TELDEVIA
{
    public class TELDEVIAActionCommand : MTKActionCommand
    {
        /// <summary>
        /// The base constructor calls the virtual cmd, so this override runs before the derived
        /// constructor body.
        /// </summary>
        public TELDEVIAActionCommand(ActionCommandType command, object param= null)
            : base(command, param)
        {
        }
        override protected void cmd(ActionCommandType command, object param)
        {
            switch (command)
            {
                case ActionCommandType.SET_DEVICE_NAME:
                    // A non-string param becomes null through the as-cast instead of throwing.
                    Add(new TELDEVIASetUserID(param as string));
                    break;
                default:
                    base.cmd(command, param);
                    break;
            }
        }

       
        
    }
}
