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
        /// A sent command that got no answer within this time, plus the time the longest answer
        /// takes on the line, is dropped.
        /// </summary>
        private static readonly TimeSpan AckTimeOut = TimeSpan.FromSeconds(3);

        /// <summary>
        /// The longest answer in bytes: a Skytraq 4 KiB log sector, or an MTK log line of 0x800
        /// bytes written as hexadecimal.
        /// </summary>
        private const int LongestAnswerBytes = 4096;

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
                if (sentCmds.Count > 0 && DateTime.Now - lastSentTime > AckTimeOut + longestAnswerTime())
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

        /// <summary>
        /// At 10 bits a byte: about 4.3 s at 9600 baud, 0.36 s at 115200. Nothing is on the way
        /// while no connection is set.
        /// </summary>
        private TimeSpan longestAnswerTime()
        {
            SerialConnection connection = dc.sp;
            return connection == null ? TimeSpan.Zero : TimeSpan.FromSeconds(LongestAnswerBytes * 10.0 / connection.Speed);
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
