using System;
using System.Collections.Generic;

namespace LoggerLib
{
    /// <summary>
    /// Base for queued or immediate device commands. Subclasses do the actual sending in
    /// execute(DeviceContext).
    /// </summary>
    public abstract class DeviceCommand
    {
        private readonly DeviceContext _context;

        /// <summary>
        /// null by default. Only subclasses that override this return sub-commands.
        /// </summary>
        public virtual IEnumerable<DeviceCommand> CmdList
        {
            get { return null; }
        }

        /// <summary>
        /// Command MUST be first in queue before send of this is done.
        /// i.e. the command does not work unless other data has been sent first
        /// </summary>
        public bool IsMustBeFirstInQueue { get; protected set; }

        public bool HasAck { get; protected set; }

        /// <summary>
        /// This commands should be sent immediately and not placed in the queue.
        /// </summary>
        public bool IsImmediate { get; set; }

        public bool IsList { get; protected set; }

        public DeviceCommand()
        {
        }

        public DeviceCommand(DeviceContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The context is looked up from its reference when the command is built, not when it runs.
        /// </summary>
        public DeviceCommand(string contextRef)
        {
            _context = DeviceContextFactory.GetDeviceContext(contextRef);
        }

        /// <summary>
        /// Runs against the context bound at construction. Throws LoggerException when the command
        /// was built without one.
        /// </summary>
        public void execute()
        {
            if (_context != null)
            {
                execute(_context);
            }
            else
            {
                //Logger Parameter Invalid
                throw new LoggerException {Message = LoggerLibUtils.l("Logger dc not set")};
            }
        }

        public abstract void execute(DeviceContext context);

        public event EventHandler Completed;

        /// <summary>
        /// Handlers run on whatever thread completes the command.
        /// </summary>
        protected void OnCompletedEvent(EventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        public event EventHandler<ProgressEventArgs> Progress;

        protected void onProgressEvent(int min, int max, int current)
        {
            if (Progress != null)
            {
                Progress(this, new ProgressEventArgs(min, max, current));
            }
        }
    }
}
