using System;
using System.Collections.Generic;
using LoggerLib.Cmds;

namespace LoggerLib
{
    /// <summary>
    /// Commands waiting to be sent, and the sent ones that wait for their answer. The send timer
    /// calls checkSendCmdFromQueue on every tick, which sends at most one command.
    /// </summary>
    public class CommandQueue
    {
        /// <summary>
        /// A sent command that got no answer within this time is dropped.
        /// </summary>
        private static readonly TimeSpan AckTimeOut = TimeSpan.FromSeconds(3);

        private readonly DeviceContext dc;
        private readonly object lockObject = new object();
        private readonly LinkedList<DeviceCommand> queue = new LinkedList<DeviceCommand>();
        private readonly List<DeviceCommand> sentCmds = new List<DeviceCommand>();
        private DateTime lastSentTime;

        public CommandQueue(DeviceContext dc)
        {
            this.dc = dc;
        }

        /// <summary>
        /// Commands queued and commands awaiting an answer.
        /// </summary>
        public int OutstandingCount
        {
            get
            {
                lock (lockObject)
                {
                    return queue.Count + sentCmds.Count;
                }
            }
        }

        /// <summary>
        /// An immediate command is sent at once; any other waits for its tick.
        /// </summary>
        public void Enqueue(DeviceCommand cmd)
        {
            if (cmd.IsImmediate)
            {
                send(cmd);
                return;
            }
            lock (lockObject)
            {
                queue.AddLast(cmd);
            }
        }

        /// <summary>
        /// Drops the answers that timed out, then sends the next command. A command that must be
        /// first waits while a sent command still awaits its answer.
        /// </summary>
        public void checkSendCmdFromQueue()
        {
            DeviceCommand cmd;
            lock (lockObject)
            {
                if (sentCmds.Count > 0 && DateTime.Now - lastSentTime > AckTimeOut)
                {
                    LoggerLibUtils.debugInfo("Time-out, dropped " + sentCmds[0]);
                    sentCmds.RemoveAt(0);
                    lastSentTime = DateTime.Now;
                }
                if (queue.Count == 0 || (queue.First.Value.IsMustBeFirstInQueue && sentCmds.Count > 0))
                {
                    return;
                }
                cmd = queue.First.Value;
                queue.RemoveFirst();
            }
            send(cmd);
        }

        /// <summary>
        /// The command and each sub-command with an answer are listed before the command is
        /// written, so an answer that comes at once finds them.
        /// </summary>
        private void send(DeviceCommand cmd)
        {
            lock (lockObject)
            {
                addAwaitingAnswer(cmd);
            }
            try
            {
                cmd.execute(dc);
            }
            catch (Exception e)
            {
                dc.OnLoggerException(e);
            }
        }

        private void addAwaitingAnswer(DeviceCommand cmd)
        {
            if (cmd.HasAck)
            {
                if (sentCmds.Count == 0)
                {
                    lastSentTime = DateTime.Now;
                }
                sentCmds.Add(cmd);
            }
            if (cmd.IsList && cmd.CmdList != null)
            {
                foreach (DeviceCommand sub in cmd.CmdList)
                {
                    addAwaitingAnswer(sub);
                }
            }
        }

        /// <summary>
        /// Removes the first sent command that the visitor acknowledges. The wait of the next one
        /// starts anew.
        /// </summary>
        public bool removeFromSentCmds(CmdVisitor visitor)
        {
            lock (lockObject)
            {
                for (int i = 0; i < sentCmds.Count; i++)
                {
                    if (visitor.IsAcknowledgeOf(sentCmds[i]))
                    {
                        sentCmds.RemoveAt(i);
                        lastSentTime = DateTime.Now;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Restarts the wait for the answers.
        /// </summary>
        public void resetTimeOut()
        {
            lock (lockObject)
            {
                lastSentTime = DateTime.Now;
            }
        }
    }
}
