/*
 * Base for builders that turn a stream of GPS records into output files. Each record goes through
 * addLogRecord, which first decides whether a new file or track must start and writes headers,
 * then hands the record to the subclass's WriteRecord. Passes are counted from NumberOfPasses:
 * Initialise and NextPass reset the first-record flag, and on the last pass file ends are
 * finalised instead of merely closed. Settings live in a locked property dictionary that raises
 * PropertyChanged on change, and progress is reported through the Progress delegate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using LoggerLib.Properties;

namespace LoggerLib.Formats
{
    public abstract class AbstractGPSOutputBuilder
            : GPSFileInterface, GPSFileConverterInterface, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// True from Initialise until the first NextPass call.
        /// </summary>
        protected bool createNewFiles;

        public int NumberOfPasses { get; protected set; }

        private event PropertyChangedEventHandler propertyChangedEvent;

        // misc.
        protected int nbrOfPassesToGo;

        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
        /// <summary>
        /// Seconds of gap between records that forces a track split; 0 disables the check.
        /// </summary>
        private int trackSepTime;
        private GPSRecord activeFields;
        private DateTime recordTime;
        private bool needsToSplitTrack;
        private bool IsTrackSplitOnLogOn;
        private bool IsOneFilePerDay;
        private bool IsOneFilePerTrack;
        /// <summary>
        /// A public delegate field rather than an event, so outside code can also replace or invoke
        /// it; addListener and removeListener combine onto it.
        /// </summary>
        public EventHandler<ProgressEventArgs> Progress;

        /// <summary>
        /// True until a record with a set clock has opened the output; CheckSplitConditions keeps
        /// it true while records carry a year of 2000 or earlier.
        /// </summary>
        protected bool IsFirstRecord;

        public int filesCreated { get; protected set; }

        public AbstractGPSFileStreamFactory StreamFactory = new MemoryGPSFileStreamFactory();

        protected AbstractGPSOutputBuilder()
        {
        }

        /// <inheritdoc />
        public virtual bool needPassToFindFieldsActivatedInLog()
        {
            return false;
        }

        public virtual void Initialise()
        {
            // With NumberOfPasses of 1, nbrOfPassesToGo becomes 0, which marks the current pass as
            // the last, so date changes and NextPass finalise files instead of only closing
            // streams.
            nbrOfPassesToGo = NumberOfPasses - 1;
            createNewFiles = true;
            initPass();
        }

        /// <summary>
        /// A missing name raises LoggerException naming it; the Try-style overload below returns
        /// false instead.
        /// </summary>
        public object GetProperty(string property)
        {
            object value;
            if (!GetProperty(property, out value))
            {
                //Unknown property
                throw new LoggerException
                      {
                          Message =
                                  string.Format(LoggerLibUtils.l("Builder '{0}' is unknown."), property)
                      };
            }
            return value;
        }

        public bool GetProperty(string property, out object result)
        {
            lock (_properties)
            {
                return _properties.TryGetValue(property, out result);
            }
        }

        public void SetProperty(string property, object value)
        {
            bool hasOldValue;
            object oldValue;
            lock (_properties)
            {
                hasOldValue = _properties.TryGetValue(property, out oldValue);
                // PropertyChanged is raised only for a new name or a value that differs by
                // object.Equals, and it is raised while the dictionary lock is held.
                if (!hasOldValue || !Equals(oldValue, value))
                {
                    _properties[property] = value;
                    OnPropertyChanged(property, oldValue, value);
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler prev;
                PropertyChangedEventHandler current = propertyChangedEvent;
                do
                {
                    prev = current;
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler) Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref propertyChangedEvent, next, prev);
                } while (current != prev);
            }
            remove
            {
                PropertyChangedEventHandler prev;
                PropertyChangedEventHandler current = propertyChangedEvent;
                do
                {
                    prev = current;
                    PropertyChangedEventHandler next = (PropertyChangedEventHandler) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref propertyChangedEvent, next, prev);
                } while (current != prev);
            }
        }

        private void OnPropertyChanged(string property, object oldValue, object newValue)
        {
            PropertyChangedEventHandler handler = propertyChangedEvent;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Always returns false. It clears createNewFiles, finalises the file only when no passes
        /// remain, and re-arms the first-record flag so the next record reopens output.
        /// </summary>
        public virtual bool NextPass()
        {
            createNewFiles = false;
            if (nbrOfPassesToGo == 0)
            {
                FinaliseFile();
            }
            initPass();
            return false;
        }

        public virtual void writeLogFmtHeader(GPSRecord fmt)
        {
        }

        public virtual void setActiveFileFields(GPSRecord activeFileFieldsFormat)
        {
        }

        protected void OnProgress(int start, int end, int current)
        {
            // Copying the delegate first means a concurrent removal between the check and the call
            // cannot leave it null.
            EventHandler<ProgressEventArgs> handler = Progress;
            if (handler != null)
            {
                handler(this, new ProgressEventArgs(start, end, current));
            }
        }

        public void addListener(EventHandler<ProgressEventArgs> progressListener)
        {
            Progress += progressListener;
        }

        public void removeListener(EventHandler<ProgressEventArgs> progressListener)
        {
            Progress -= progressListener;
        }

        public void addLogRecord(GPSRecord r)
        {
            // The split check runs before WriteRecord, so a record that starts a new file or track
            // is written after that file's headers.
            CheckSplitConditions(r);
            WriteRecord(r);
        }

        public void NewTrack()
        {
            StartNewTrack();
        }

        public virtual void FinaliseFile()
        {
        }

        public virtual void CloseStream()
        {
        }

        private void initPass()
        {
            IsFirstRecord = true;
        }

        public abstract void WriteRecord(GPSRecord r);

        public void writeTxt(string txt)
        {
        }

        public virtual void CreateFile(DateTime utc, bool createFile)
        {
        }

        public virtual void StartNewTrack()
        {
        }

        public virtual void Stop()
        {
        }

        private StreamWriter outFile;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        private int previousDate;

        private DateTime previousTime;

        private DateTime nextPreviousTime;

        /// <seealso cref="CheckSplitConditions"/>
        private bool cachedRecordIsNeeded(GPSRecord r)
        {
            return true;
        }

        /// <summary>
        /// Check if there is a condition that requires the file to be split
        /// </summary>
        /// <remarks>
        /// This method is not inline to ease debugging.
        /// </remarks>
        public void CheckSplitConditions(GPSRecord r)
        {
            bool isNewDate = false;
            int date = 0;
            // previousTime takes the value saved in nextPreviousTime and is the reference for the
            // gap check below.
            previousTime = nextPreviousTime;
            // A log-on record starts a new track only when splitting on log-on is enabled.
            needsToSplitTrack = r.IsLogOn && IsTrackSplitOnLogOn;
            if (r.HasUtc)
            {
                recordTime = r.UTCDateTime;
                if (IsOneFilePerDay || IsOneFilePerTrack)
                {
                    // Packs the date into one sortable integer: day and month each fit below 128
                    // and the year sits from bit 14 up, so a later calendar date always gives a
                    // larger number; for example, year Y, month 3, day 5 gives Y*16384 + 389.
                    date = (recordTime.Year << 14) + (recordTime.Month << 7) + recordTime.Day;
                    // Only a date later than the stored one counts as new; an earlier date does
                    // not.
                    isNewDate = date > previousDate;
                }
                if (trackSepTime != 0)
                {
                    // Example: with trackSepTime 60 and previousTime 10:00:00, a record at
                    // 10:01:30 is past 10:01:00 and sets the split flag.
                    needsToSplitTrack |= r.UTCDateTime > previousTime.AddSeconds(trackSepTime);
                }
            }

            // Check for new file based on current record located in a new date
            if ((IsOneFilePerDay && isNewDate && activeFields.HasUtc) ||
                (IsFirstRecord || (IsOneFilePerTrack && needsToSplitTrack)))
            {
                if (cachedRecordIsNeeded(r))
                {
                    bool dateWasSet = true;
                    needsToSplitTrack = false;
                    // The packed date is stored even when the clock is unset, so the next valid
                    // date compares against it; a record without UTC stores 0.
                    previousDate = date;
                    // A year no later than 2000, the first day of 1970 included, is treated as an
                    // unset clock.
                    if (r.HasUtc && recordTime.Year <= 2000)
                    {
                        // ignore GPS time logged before RTC is set.
                        dateWasSet = false;
                    }
                    // On the last pass a date change finalises the file; earlier passes only close
                    // the stream. A track split with no date change takes the other branch and
                    // writes headers again without closing anything.
                    if (!IsFirstRecord && isNewDate)
                    {
                        // Finalize file; Date has changed
                        if (nbrOfPassesToGo == 0)
                        {
                            FinaliseFile();
                        }
                        else
                        {
                            CloseStream();
                        }
                    }
                    else
                    {
                        // Yes, it's first record but it's too early to open the file!
                        IsFirstRecord = !dateWasSet;
                    }
                    // Headers are written only for records with a set clock. A failure is logged,
                    // and addLogRecord still passes the record to WriteRecord.
                    if (dateWasSet)
                    {
                        try
                        {
                            writeLogFmtHeader(activeFields);
                            writeDataHeader();
                        }
                        catch (Exception e)
                        {
                            // Catch errors such as disk full
                            LoggerLibUtils.debugInfo(Resources.DBG_InitialHeaderOrAppend, e);
                        }
                    }
                }
            }
        }

        protected virtual void WriteFileHeader(string Name)
        {
        }

        protected virtual void writeDataHeader()
        {
        }
    }
}
