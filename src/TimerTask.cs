/*
 * Wraps a System.Threading.Timer that calls the abstract run on thread-pool threads. Scheduling
 * again disposes the previous timer first, and Dispose stops it.
 */
using System;
using System.Threading;

namespace LoggerLib
{
    public abstract class TimerTask : IDisposable
    {
        public abstract void run();

        public void scheduleAtFixedRate(int initialDelay, int period)
        {
            if (TimerItem != null)
            {
                TimerItem.Dispose();
            }
            // Both values are milliseconds. Callbacks may overlap when run takes longer than the
            // period.
            TimerItem = new Timer(TimerDelegate, null, initialDelay, period);
        }

        private void TimerDelegate(object stateObj)
        {
            run();
        }

        private Timer TimerItem;

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (TimerItem != null)
                {
                    TimerItem.Dispose();
                    TimerItem = null;
                }
            }
        }

        #endregion
    }
}
