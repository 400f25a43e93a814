/*
 * Collects the given commands, in array order, into one macro command that carries the queue
 * flags.
 */
using LoggerLib.Cmds;

namespace LoggerLib.MTK
{
    /// <summary>
    /// Commands sent together as one.
    /// </summary>
    public class MTKMultiCommand : MacroCommand
    {
        public MTKMultiCommand(DeviceCommand[] cmds, bool isMustBeFirstInQueue, bool isImmediate)
        {
            foreach (DeviceCommand cmd in cmds)
            {
                Add(cmd);
            }
            // CommandQueue sends an immediate command at once; a must-be-first one waits while any
            // sent command awaits its answer.
            IsMustBeFirstInQueue = isMustBeFirstInQueue;
            IsImmediate = isImmediate;
        }
    }
}
