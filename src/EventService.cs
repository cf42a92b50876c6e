/*
 * Keeps an in-memory copy of the calendar entries for a window around now, and checks them for
 * reminders due in the current minute. An hourly timer reloads the entries through EventProvider,
 * and a one-minute timer scans them with WhenCalculator. Both timer handlers take lockObject, so a
 * reload and a scan never overlap. Start, Pause, Resume and Stop move the service between Stopped,
 * Started and Paused, and each change posts a notification through an AsyncOperation captured when
 * the object is built. Those notifications reach handlers on that construction-time
 * synchronization context, while reminder events from a scan are raised directly on the scanning
 * thread.
 */
using System;
using System.Collections.Generic;
using Google.GData.Calendar;
using System.Threading;
using Google.GData.Client;
using System.ComponentModel;
using System.Collections.Specialized;

namespace GoogleCalendarReminder {
    /// <summary>
    /// Manages Google Calendar events and reminders.
    /// </summary>
    public class EventService {
        #region Private
        /// <summary>
        /// Shared by every instance: it maps each instance's key, the text of the time it was
        /// built, to its AsyncOperation, so no two live instances share a key; the finalizer
        /// removes the entry.
        /// </summary>
        private static HybridDictionary _asyncIds = new HybridDictionary();
        #endregion

        #region Fields
        /// <summary>
        /// The events of the Calendar Service.
        /// </summary>
        private EventEntryWrapperCollection _events;

        /// <summary>
        /// Fires every 60 seconds while the service is Started, to scan the cached entries for due
        /// reminders.
        /// </summary>
        private System.Timers.Timer _minuteTimer;

        /// <summary>
        /// Fires every hour while Started, to reload the entries from the calendar feed.
        /// </summary>
        private System.Timers.Timer _hourTimer;
        /// <summary>
        /// Built without an interval, so it uses the Timer class default; it runs only while the
        /// service is Paused.
        /// </summary>
        private System.Timers.Timer _pauseTimer;
        /// <summary>
        /// Counts pause-timer elapses since Pause; Resume only checks whether it is above zero.
        /// </summary>
        private int _pauseMinuteCount;

        private Google.GData.Calendar.CalendarService _service;
        /// <summary>
        /// Starts as Stopped, the enum's first member and default value.
        /// </summary>
        private EventServiceState _state;

        /// <summary>
        /// Created in the constructor; Post sends each callback to the synchronization context that
        /// was current at that moment.
        /// </summary>
        private AsyncOperation _asyncOp;

        /// <summary>
        /// Created once in the constructor; each one wraps a handler that casts the posted object
        /// back to its argument type.
        /// </summary>
        private SendOrPostCallback _onExceptionOccured;
        private SendOrPostCallback _onEventOccured;
        private SendOrPostCallback _onPausedOccured;
        private SendOrPostCallback _onResumedOccured;
        private SendOrPostCallback _onStartedOccured;
        private SendOrPostCallback _onStoppedOccured;

        /// <summary>
        /// Set when a reload throws LoggedException; Start reads it right after its own synchronous
        /// reload to decide whether to go on.
        /// </summary>
        private Exception _exception;
        #endregion

        #region Methods
        /// <summary>
        /// Reloads under lockObject. On LoggedException it stops the service, posts
        /// ExceptionOccured with cancelled set to true, and records the exception; exceptions of
        /// other types are not caught here.
        /// </summary>
        private void _hourTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            try {
                lock (lockObject) {
                    refreshEvents();
                }
            } catch(LoggedException le) {
                // Stop runs first, so its Stopped notification is posted before the exception is.
                // When Start is still in Stopped, Stop does nothing and only the exception is
                // posted.
                this.Stop();
                _asyncOp.Post(_onExceptionOccured, new AsyncCompletedEventArgs(le, true, _asyncOp.UserSuppliedState));
                // Set after the post but before the method returns, so Start, which calls this
                // synchronously, sees it.
                _exception = le;
            }
        }

        /// <summary>
        /// Takes lockObject so a scan never runs while a reload is clearing and refilling _events.
        /// </summary>
        private void _minuteTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            lock (lockObject) {
                scanEvents();
            }
        }

        /// <summary>
        /// Runs on a timer thread and only increments the counter, without locking.
        /// </summary>
        private void _pauseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
            _pauseMinuteCount++;
        }

        /// <summary>
        /// A posted object of the wrong type reaches the On method as null, because of the "as"
        /// cast.
        /// </summary>
        private void onEventOccuredHandler(object e) {
            this.OnEventOccured(e as EventEntryWrapperEventArgs);
        }

        private void onExceptionOccuredHandler(object e) {
            this.OnExceptionOccured(e as AsyncCompletedEventArgs);
        }

        private void onPausedHandler(object e) {
            this.OnPaused(e as EventArgs);
        }

        private void onResumedHandler(object e) {
            this.OnResumed(e as EventArgs);
        }

        private void onStartedHandler(object e) {
            this.OnStarted(e as EventArgs);
        }

        private void onStoppedHandler(object e) {
            this.OnStopped(e as EventArgs);
        }

        /// <summary>
        /// The window comes from DateTimeFormatter for the current time. Fetching happens outside
        /// the _events lock, so a slow query does not block readers. If GetEvents throws, _events
        /// keeps its previous contents.
        /// </summary>
        private void refreshEvents() {
            DateTimeFormatter dateTimeFormatter = new DateTimeFormatter(DateTime.Now);
            EventEntry[] eventEntryArray =
                EventProvider.GetEvents(
                    this.Service,
                    dateTimeFormatter.StartTime,
                    dateTimeFormatter.EndTime);
            // Clear and refill happen under one lock, so no reader that also locks _events sees a
            // half-filled list.
            lock (_events) {
                _events.Clear();

                foreach(EventEntry item in eventEntryArray) {
                    _events.Add(new EventEntryWrapper(item));
                }
            }
        }

        /// <summary>
        /// The current time is read once, so every entry is checked against the same minute.
        /// </summary>
        private void scanEvents() {
            DateTime dateTimeNow = DateTime.Now;

            lock (_events) {
                // Each time of an entry is tested on its own, so an entry with two times due in
                // the same minute raises two notifications.
                foreach(EventEntryWrapper eventEntry in _events) {
                    foreach(WhenWrapper when in eventEntry.Times) {
                        if(WhenCalculator.IsReminderNow(when, dateTimeNow)) {
                            // Raised synchronously while _events is locked, on a timer thread or
                            // on the thread that called Start or Resume, not posted through
                            // _asyncOp.
                            this.OnEventOccured(new EventEntryWrapperEventArgs(eventEntry));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Touches only the minute and hour timers; the pause timer is handled by Pause and Resume.
        /// </summary>
        private void startTimers() {
            _minuteTimer.Start();
            _hourTimer.Start();
        }

        private void stopTimers() {
            _minuteTimer.Stop();
            _hourTimer.Stop();
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="EventService"/> class.
        /// </summary>
        public EventService() {
            _events = new EventEntryWrapperCollection();

            // 60000 ms is one minute. AutoReset repeats it, and ticks are counted from Start
            // rather than aligned to clock minutes.
            _minuteTimer = new System.Timers.Timer(60000);
            _minuteTimer.AutoReset = true;
            _minuteTimer.Elapsed += new System.Timers.ElapsedEventHandler(_minuteTimer_Elapsed);

            // 3600000 ms is one hour.
            _hourTimer = new System.Timers.Timer(3600000);
            _hourTimer.AutoReset = true;
            _hourTimer.Elapsed += new System.Timers.ElapsedEventHandler(_hourTimer_Elapsed);

            _pauseTimer = new System.Timers.Timer();
            _pauseTimer.AutoReset = true;
            _pauseTimer.Elapsed += new System.Timers.ElapsedEventHandler(_pauseTimer_Elapsed);

            _onEventOccured = new SendOrPostCallback(onEventOccuredHandler);
            _onExceptionOccured = new SendOrPostCallback(onExceptionOccuredHandler);
            _onPausedOccured = new SendOrPostCallback(onPausedHandler);
            _onResumedOccured = new SendOrPostCallback(onResumedHandler);
            _onStartedOccured = new SendOrPostCallback(onStartedHandler);
            _onStoppedOccured = new SendOrPostCallback(onStoppedHandler);

            // The key is the current time as text, so an instance built within the same displayed
            // time as a live one finds the key taken and loops until the text changes. Any
            // exception inside is swallowed and retried. The key becomes the operation's
            // UserSuppliedState.
            while(true) {
                try {
                    string key = DateTime.Now.ToString();

                    lock (_asyncIds) {
                        if(_asyncIds[key] == null) {
                            // CreateOperation captures SynchronizationContext.Current, so the
                            // context must be set before this constructor runs.
                            _asyncOp = AsyncOperationManager.CreateOperation(key);
                            _asyncIds.Add(key, _asyncOp);
                            break;
                        }
                    }
                } catch(Exception) {
                }
            }
        }

        /// <summary>
        /// Runs the default constructor first, so timers, callbacks and the AsyncOperation exist
        /// before Service is set.
        /// </summary>
        public EventService(Google.GData.Calendar.CalendarService service)
            : this() {
            Service = service;
        }
        #endregion

        #region Destructors
        /// <summary>
        /// Runs on the finalizer thread and frees this instance's key in the shared table.
        /// </summary>
        ~EventService() {
            lock (_asyncIds) {
                _asyncIds.Remove(_asyncOp.UserSuppliedState);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Occurs when an exception is thrown in the asynchronous process.
        /// </summary>
        public event EventHandler<AsyncCompletedEventArgs> ExceptionOccured;

        /// <summary>
        /// Occurs when an event reminder has been triggered (a reminder has fired).
        /// </summary>
        public event EventHandler<EventEntryWrapperEventArgs> EventOccured;

        /// <summary>
        /// Occurs when the service is paused.
        /// </summary>
        public event EventHandler Paused;

        /// <summary>
        /// Occurs when the service is resumed.
        /// </summary>
        public event EventHandler Resumed;

        /// <summary>
        /// Occurs when the service is started.
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Occurs when the service is stopped.
        /// </summary>
        public event EventHandler Stopped;
        #endregion

        #region Protected
        /// <summary>
        /// Raises the <see cref="ExceptionOccured"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnExceptionOccured(AsyncCompletedEventArgs e) {
            // Nothing is raised when there is no subscriber.
            if(ExceptionOccured != null)
                ExceptionOccured(this, e);
        }

        /// <summary>
        /// Raises the <see cref="EventOccured"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnEventOccured(EventEntryWrapperEventArgs e) {
            if(EventOccured != null)
                EventOccured(this, e);
        }

        /// <summary>
        /// Raises the <see cref="Paused"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnPaused(EventArgs e) {
            if(Paused != null)
                Paused(this, e);
        }

        /// <summary>
        /// Raises the <see cref="Resumed"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnResumed(EventArgs e) {
            if(Resumed != null)
                Resumed(this, e);
        }

        /// <summary>
        /// Raises the <see cref="Started"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStarted(EventArgs e) {
            if(Started != null)
                Started(this, e);
        }

        /// <summary>
        /// Raises the <see cref="Stopped"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnStopped(EventArgs e) {
            if(Stopped != null)
                Stopped(this, e);
        }
        #endregion

        #region Locks
        private object lockObject = new object();
        #endregion

        #region Public

        /// <summary>
        /// Gets or sets the service.
        /// </summary>
        public Google.GData.Calendar.CalendarService Service {
            // Changing the service does not restart anything; the next reload reads the new value.
            get { return _service; }
            set {
                _service = value;
            }
        }

        /// <summary>
        /// Gets the current state of the service.
        /// </summary>
        public EventServiceState State {
            get { return _state; }
        }

        /// <summary>
        /// Starts service.
        /// </summary>
        /// <exception cref="System.NullReferenceException">
        /// The exception that is thrown when a null reference 
        /// is used in a way that causes the referenced object to be required.
        /// </exception>
        public void Start() {
            // Only acts from Stopped. Calling it while Started or Paused does nothing, so a paused
            // service must be resumed instead.
            if(this.State == EventServiceState.Stopped) {
                stopTimers();

                // Throws before any state changes.
                if(Service == null)
                    throw new NullReferenceException("The Service property must be set before calling the Start method.");

                // Cleared so a failure left by an earlier hourly reload doesn't count as this one's.
                _exception = null;

                // A synchronous first reload on the caller's thread. If it fails, _exception is
                // set, the state stays Stopped and no timers run, so a later Start can retry.
                _hourTimer_Elapsed(this, null);
                if(_exception == null) {
                    // An immediate scan, so reminders due in this minute fire without waiting 60
                    // seconds for the first tick.
                    _minuteTimer_Elapsed(this, null);

                    startTimers();
                    _state = EventServiceState.Started;
                    _asyncOp.Post(_onStartedOccured, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Pauses the service.
        /// </summary>
        public void Pause() {
            // Only acts from Started.
            if(this.State == EventServiceState.Started) {
                stopTimers();
                // The count is reset before the pause timer starts, so Resume sees only elapses
                // from this pause.
                _pauseMinuteCount = 0;
                _pauseTimer.Start();
                _state = EventServiceState.Paused;
                _asyncOp.Post(_onPausedOccured, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Resumes the service.
        /// </summary>
        public void Resume() {
            if(this.State == EventServiceState.Paused) {
                _pauseTimer.Stop();

                // Only one catch-up scan runs, for the minute of Resume. For example, paused at
                // 10:00:10 and resumed at 10:05:30: the scan checks 10:05 only, and reminders due
                // from 10:01 to 10:04 are not raised.
                if(_pauseMinuteCount > 0)
                    _minuteTimer_Elapsed(this, null);

                // No reload happens here; the hour timer begins a full new interval.
                this.startTimers();
                _state = EventServiceState.Started;
                _asyncOp.Post(_onResumedOccured, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public void Stop() {
            // Acts from Started or Paused.
            if(this.State != EventServiceState.Stopped) {
                stopTimers();
                // With the cache emptied, no reminder can fire until the next Start reloads.
                lock (_events) {
                    _events.Clear();
                }
                _state = EventServiceState.Stopped;
                _asyncOp.Post(_onStoppedOccured, EventArgs.Empty);
            }
        }

        #endregion
    }
}
