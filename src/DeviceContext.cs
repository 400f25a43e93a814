/*
 * Holds the per-device state that commands, the controller and the decoder share: the serial
 * connection, the command queue, the decoder state, a dynamic property bag and a set of events.
 * Incoming serial data is decoded under a lock by the current LinkDecoderState into packets. Those
 * packets are queued and delivered to RcvdDataPacketEvent subscribers on a background thread, so
 * decoding never waits on handlers. A timer firing every 20 ms drives the controller, then the Run
 * event, then the command queue. Subclasses set deviceModel and deviceController after this
 * constructor has already started the timer, so a tick tolerates a null controller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO.Ports;
using System.Threading;
using LoggerLib.NMEA;

namespace LoggerLib
{
    /// <summary>
    /// Deriving from DynamicObject lets callers read and write arbitrary device settings as dynamic
    /// members backed by the property dictionary. Every event below uses a lock-free add and
    /// remove, so subscribers can change from any thread.
    /// </summary>
    public class DeviceContext
            : DynamicObject, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Candidate values for deviceType; the constructor stores whatever string it is given
        /// without checking it against these.
        /// </summary>
        public const string DEVICE_TYPE_SKYTRAQ_VENUS6 = "skytraq6";
        public const string DEVICE_TYPE_TRANSYSTEM = "transystem";
        public const string DEVICE_TYPE_TELDEVIA = "teldevia";

        /// <summary>
        /// Public so controllers can enqueue commands; the send timer checks it on every tick.
        /// </summary>
        public CommandQueue cmdQueue;

        public string deviceType { get; private set; }
        public string deviceReference { get; private set; }
        public bool IsDisposed { get; protected set; }

        public LoggerInfo LoggerInfo { get; private set; }

        /// <summary>
        /// The timer is started last so that every object its tick touches already exists.
        /// deviceModel and deviceController are still null at that point and stay null until a
        /// subclass constructor sets them.
        /// </summary>
        internal DeviceContext(string deviceType, string deviceReference)
        {
            this.deviceType = deviceType;
            this.deviceReference = deviceReference;
            SerialBuffer = new SerialReadBuffer(this);
            LoggerInfo = new LoggerInfo();
            // Assigning through the state setter calls enterState on the new decoder, before any
            // serial connection exists.
            state = new NMEAReaderState();

            cmdQueue = new CommandQueue(this);
            sendTimer = new SendTimer(this);
            // The first tick comes after 100 ms, then one every 20 ms on a thread-pool thread.
            sendTimer.scheduleAtFixedRate(100, 20);
        }

        /// <summary>
        /// Serialises decoding, so two DataReceived callbacks cannot pull bytes from the decoder at
        /// the same time.
        /// </summary>
        private readonly object rcvLockObj = new object();

        /// <summary>
        /// Backing store for GetProperty, SetProperty and the dynamic members; every access locks
        /// the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IsDisposed is set even on the finaliser path, but managed resources are released only
        /// when disposing is true. The timer goes first so no new ticks are scheduled against a
        /// closing port. sp is cleared through its setter, which also detaches the data handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
            if (disposing)
            {
                if (sendTimer != null)
                {
                    sendTimer.Dispose();
                }

                if (sp != null)
                {
                    // Close is called only for an open connection; Dispose runs either way.
                    if (sp.IsConnected)
                    {
                        sp.Close();
                    }
                    sp.Dispose();
                    sp = null;
                }
            }
        }

        #endregion

        private SerialConnection _sp;

        /// <summary>
        /// Setting this moves the DataReceived subscription from the old connection to the new one;
        /// assigning null detaches it and leaves no connection.
        /// </summary>
        public SerialConnection sp
        {
            get { return _sp; }
            set { OnUpdateSerialConnection(value); }
        }

        public SerialReadBuffer SerialBuffer { get; private set; }

        /// <summary>
        /// Assigning the same connection again detaches and then re-attaches the handler, so it
        /// stays subscribed exactly once.
        /// </summary>
        private void OnUpdateSerialConnection(SerialConnection newSp)
        {
            if (_sp != null)
            {
                SerialConnection oldSp = _sp;
                _sp = null; // Prevent possible access to not available connection
                oldSp.DataReceived -= DataReceivedHandler;
            }
            _sp = newSp;
            if (_sp != null)
            {
                _sp.DataReceived += DataReceivedHandler;
            }
        }

        /// <summary>
        /// Drains every complete packet the current decoder can produce and hands each to
        /// OnRcvdDataPacketEvent. That method only queues the packet, so this serial event thread
        /// is not held up by packet handlers. With no decoder state, nothing is read.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            lock (rcvLockObj)
            {
                if (state != null)
                {
                    object packet;
                    while ((packet = state.getDataPacket(this)) != null)
                    {
                        OnRcvdDataPacketEvent(packet);
                    }
                }
            }
        }

        public DeviceModel deviceModel { get; protected set; }

        public DeviceController deviceController { get; protected set; }

        /// <summary>
        /// Delegates to the controller, which for MTK devices just enqueues the command. With no
        /// controller, the command is dropped without error.
        /// </summary>
        public void execute(DeviceCommand cmd)
        {
            if (deviceController != null)
            {
                deviceController.execute(cmd);
            }
        }

        private event EventHandler runEvent;

        /// <summary>
        /// Subscribers are invoked by SendTimer on every tick, after the controller's run and
        /// before the queue check. Add and remove use a compare-exchange loop: if another thread
        /// changed the delegate between the read and the exchange, the loop retries with the newer
        /// value, so no concurrent subscription is lost.
        /// </summary>
        public event EventHandler Run
        {
            add
            {
                EventHandler prev;
                EventHandler current = runEvent;
                do
                {
                    prev = current;
                    EventHandler next = (EventHandler) Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref runEvent, next, prev);
                } while (current != prev);
            }
            remove
            {
                EventHandler prev;
                EventHandler current = runEvent;
                do
                {
                    prev = current;
                    EventHandler next = (EventHandler) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref runEvent, next, prev);
                } while (current != prev);
            }
        }

        /// <summary>
        /// Throwing counterpart of the Try-style overload below; a missing name raises
        /// LoggerException naming the property.
        /// </summary>
        public object GetProperty(string property)
        {
            object value;
            if (!GetProperty(property, out value))
            {
                throw new LoggerException
                      {
                          Message =
                                  string.Format(LoggerLibUtils.l("Device parameter '{0}' is unknown."), property)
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

        /// <summary>
        /// Stores the value and raises PropertyChanged only when the name is new or the value
        /// differs by object.Equals, so setting the same value twice raises one event. The event is
        /// raised while the dictionary lock is held, so other threads reading properties wait until
        /// the handlers return.
        /// </summary>
        public void SetProperty(string property, object value)
        {
            bool hasOldValue;
            object oldValue;
            lock (_properties)
            {
                hasOldValue = _properties.TryGetValue(property, out oldValue);
                if (!hasOldValue || !Equals(oldValue, value))
                {
                    _properties[property] = value;
                    OnPropertyChanged(property, oldValue, value);
                }
            }
        }

        /// <summary>
        /// Any member assignment on a dynamic reference succeeds and creates or updates the named
        /// property.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            SetProperty(binder.Name, value);
            return true;
        }

        /// <summary>
        /// Returns false for an unknown name, so the dynamic binder reports a missing member
        /// instead of going down the throwing GetProperty path.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return GetProperty(binder.Name, out result);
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

        /// <summary>
        /// Only the property name reaches subscribers. The delegate is copied to a local so a
        /// concurrent unsubscribe cannot null it between the check and the call.
        /// </summary>
        private void OnPropertyChanged(string property, object oldValue, object newValue)
        {
            PropertyChangedEventHandler handler = propertyChangedEvent;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Normal event that all events are emitted to.
        /// </summary>
        private event EventHandler<LoggerEventArgs> loggerEvent;

        public event EventHandler<LoggerEventArgs> loggerEventHandler
        {
            add
            {
                EventHandler<LoggerEventArgs> prev;
                EventHandler<LoggerEventArgs> current = loggerEvent;
                do
                {
                    prev = current;
                    EventHandler<LoggerEventArgs> next = (EventHandler<LoggerEventArgs>) Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref loggerEvent, next, prev);
                } while (current != prev);
            }
            remove
            {
                EventHandler<LoggerEventArgs> prev;
                EventHandler<LoggerEventArgs> current = loggerEvent;
                do
                {
                    prev = current;
                    EventHandler<LoggerEventArgs> next = (EventHandler<LoggerEventArgs>) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref loggerEvent, next, prev);
                } while (current != prev);
            }
        }

        /// <summary>
        /// The local copy avoids a race with unsubscription between the null check and the
        /// invocation.
        /// </summary>
        internal virtual void OnLoggerEvent(LoggerEventArgs args)
        {
            EventHandler<LoggerEventArgs> handler = loggerEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Separate event for Exceptions only. 
        /// </summary>
        private event EventHandler loggerExceptionEvent;

        public event EventHandler loggerExceptionEventHandler
        {
            add
            {
                EventHandler prev;
                EventHandler current = loggerExceptionEvent;
                do
                {
                    prev = current;
                    EventHandler next = (EventHandler) Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref loggerExceptionEvent, next, prev);
                } while (current != prev);
            }
            remove
            {
                EventHandler prev;
                EventHandler current = loggerExceptionEvent;
                do
                {
                    prev = current;
                    EventHandler next = (EventHandler) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref loggerExceptionEvent, next, prev);
                } while (current != prev);
            }
        }

        /// <summary>
        /// A single LoggerEventArgs of type EXCEPTION goes first to the general event and then to
        /// the exception-only event, so a listener on both sees the same exception twice.
        /// </summary>
        internal virtual void OnLoggerException(Exception e)
        {
            LoggerEventArgs msg = new LoggerEventArgs
                                  {
                                          type = GpsEvent.EXCEPTION,
                                          arg = e
                                  };
            EventHandler<LoggerEventArgs> handler = loggerEvent;
            if (handler != null)
            {
                handler(this, msg);
            }
            EventHandler exceptionHandler = loggerExceptionEvent;
            if (exceptionHandler != null)
            {
                exceptionHandler(this, msg);
            }
        }

        private event EventHandler<RcvdDataPacketEventArgs> rcvdDataPacketHandlers;

        /// <summary>
        /// New responses from logger are given through this event.
        /// Many response types is handled here,
        /// like e.g. conditional response and ordinary responses 
        /// (see the response object implementation).
        /// </summary>
        public event EventHandler<RcvdDataPacketEventArgs> RcvdDataPacketEvent
        {
            add
            {
                EventHandler<RcvdDataPacketEventArgs> prev;
                EventHandler<RcvdDataPacketEventArgs> current = rcvdDataPacketHandlers;
                do
                {
                    prev = current;
                    EventHandler<RcvdDataPacketEventArgs> next =
                            (EventHandler<RcvdDataPacketEventArgs>) Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange(ref rcvdDataPacketHandlers, next, prev);
                } while (current != prev);
            }
            remove
            {
                EventHandler<RcvdDataPacketEventArgs> prev;
                EventHandler<RcvdDataPacketEventArgs> current = rcvdDataPacketHandlers;
                do
                {
                    prev = current;
                    EventHandler<RcvdDataPacketEventArgs> next =
                            (EventHandler<RcvdDataPacketEventArgs>) Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange(ref rcvdDataPacketHandlers, next, prev);
                } while (current != prev);
            }
        }

        /// <summary>
        /// Packets waiting for delivery, filled by the decoding path and emptied by the emitter
        /// thread. Every access locks the queue itself, except the count check at the end of each
        /// emitter loop.
        /// </summary>
        private readonly Queue<object> queueRcvdPackets = new Queue<object>();
        /// <summary>
        /// Held by an emitter thread for as long as it is delivering packets; probing it with
        /// TryEnter shows whether one is running.
        /// </summary>
        private readonly object rcvPacketEventSenderBusy = new object();

        // Exit protection
        private readonly object evtRcvdPacketEventEmitterExitLock = new object();

        /// <summary>
        /// Runs under the exit lock, so the enqueue and the busy probe happen as one step relative
        /// to the emitter's end-of-queue check. Either the running emitter sees the new packet when
        /// it checks the count, or it has already released the busy lock and the probe here
        /// succeeds and starts a new emitter. The probe lock is released at once; the new thread
        /// takes it for itself.
        /// </summary>
        protected virtual void OnRcvdDataPacketEvent(object response)
        {
            lock (evtRcvdPacketEventEmitterExitLock)
            {
                lock (queueRcvdPackets)
                {
                    queueRcvdPackets.Enqueue(response);
                    // A length above one means delivery is behind the decoder; the backlog is
                    // logged for debugging.
                    if (queueRcvdPackets.Count > 1)
                    {
                        LoggerLibUtils.debugInfo(string.Format("Enqueued {0}", queueRcvdPackets.Count), null);
                    }
                }

                if (Monitor.TryEnter(rcvPacketEventSenderBusy))
                {
                    try
                    {
                        startRcvdPacketEmitterThread();
                    }
                    finally
                    {
                        Monitor.Exit(rcvPacketEventSenderBusy);
                    }
                }
            }
        }

        private void startRcvdPacketEmitterThread()
        {
            // Create a background thread
            Thread t = new Thread(rcvdPacketEmitter) {IsBackground = true};
            t.Start();
        }

        /// <summary>
        /// Delivers queued packets one at a time, in arrival order, on a background thread. A
        /// handler exception is reported through OnLoggerException and the loop continues. The
        /// busy lock is released under the exit lock, so a packet queued after the last count check
        /// finds it free and starts a new emitter.
        /// </summary>
        private void rcvdPacketEmitter()
        {
            // Blocks until the busy lock is free, so emitters deliver one at a time.
            Monitor.Enter(rcvPacketEventSenderBusy);
            bool hasMore = true;
            do
            {
                object response;
                lock (queueRcvdPackets)
                {
                    // An empty queue yields null, which skips delivery below.
                    response = queueRcvdPackets.Count == 0 ? null : queueRcvdPackets.Dequeue();
                }

                // With no subscribers, the dequeued packet is discarded.
                EventHandler<RcvdDataPacketEventArgs> handler = rcvdDataPacketHandlers;
                if (response != null && handler != null)
                {
                    try
                    {
                        handler(this, new RcvdDataPacketEventArgs {Packet = response});
                    }
                    catch (Exception e)
                    {
                        OnLoggerException(e);
                    }
                }

                lock (evtRcvdPacketEventEmitterExitLock)
                {
                    // Count is read without the queue lock. The exit lock alone orders this check
                    // against OnRcvdDataPacketEvent, which holds that lock while enqueueing.
                    hasMore = queueRcvdPackets.Count != 0;
                    if (!hasMore)
                    {
                        Monitor.Exit(rcvPacketEventSenderBusy);
                    }
                }
            } while (hasMore);
        }

        private LinkDecoderState _state;

        /// <summary>
        /// Setting an equal state does nothing. A different state calls exitState on the old
        /// decoder and then enterState on the new one. Null only exits the old decoder, which stops
        /// decoding in DataReceivedHandler.
        /// </summary>
        public LinkDecoderState state
        {
            get { return _state; }
            set
            {
                if (_state != null && !_state.Equals(value))
                {
                    _state.exitState(this);
                    _state = null;
                }
                if (_state == null)
                {
                    _state = value;
                    if (_state != null)
                    {
                        _state.enterState(this);
                    }
                }
            }
        }

        private class SendTimer
                : TimerTask
        {
            public SendTimer(DeviceContext dc)
            {
                this.dc = dc;
            }

            public override void run()
            {
                // A tick that finds the previous one still running is skipped rather than queued,
                // since timer callbacks can overlap when the work outlasts the 20 ms period.
                if (Monitor.TryEnter(lockObject))
                {
                    try
                    {
                        // Order within a tick: controller work, then Run subscribers, then one
                        // queue check for a command to send.
                        if (dc.deviceController != null)
                        {
                            dc.deviceController.run();
                        }

                        EventHandler runHandler = dc.runEvent;
                        if (runHandler != null)
                        {
                            runHandler(dc, EventArgs.Empty);
                        }

                        if (dc.cmdQueue != null)
                        {
                            dc.cmdQueue.checkSendCmdFromQueue();
                        }
                    }
                    finally
                    {
                        Monitor.Exit(lockObject);
                    }
                }
            }

            private DeviceContext dc;
            private object lockObject = new object();
        }

        private TimerTask sendTimer;
        private event PropertyChangedEventHandler propertyChangedEvent;
    }
}
