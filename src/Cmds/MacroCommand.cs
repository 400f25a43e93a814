using System.Collections.Generic;

namespace LoggerLib.Cmds
{
    /// <summary>
    /// Groups child commands into one unit; executing it runs every child in insertion order, and
    /// an empty macro does nothing.
    /// </summary>
    public class MacroCommand : DeviceCommand
    {
        public MacroCommand()
            : base()
        {
            this.IsList = true;
            this.HasAck = false;

        }
        public override IEnumerable<DeviceCommand> CmdList
        {
            // Exposes the live child list, so callers see later Add or Insert calls.
            get { return this.cmds; }
        }
        public override void execute(DeviceContext context)
        {
            foreach (DeviceCommand cmd in cmds)
                cmd.execute(context);
        }
        public void Add(DeviceCommand cmd)
        {
            cmds.Add(cmd);
        }
        public void Insert(int idx, DeviceCommand cmd)
        {
            cmds.Insert(idx,cmd);
        }
        public bool HasCommands { get { return cmds.Count > 0; } }
         private readonly List<DeviceCommand> cmds = new List<DeviceCommand>();

    }
}
