/*
 * Runs the tray application. It keeps a single instance through a named mutex, asks once about
 * starting with Windows, binds an EventService on the Windows Forms synchronization context to a
 * CalendarService, then builds the alert form and a notification icon with a context menu. It
 * loads stored credentials or prompts for them, starts the service and runs a message loop with no
 * main form. When the service reports a failure it shows a balloon once and starts a five-minute
 * timer that retries Start until the service reaches Started. Menu items restart the service,
 * change credentials, and toggle autostart and the accepted reminder methods.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using Google.GData.Calendar;
using Google.GData.Client;
using System.ComponentModel;
using System.Runtime.InteropServices;
using GoogleCalendarReminder.gui;
using System.Timers;

namespace GoogleCalendarReminder
{
    static class Program
    {
        #region Fields
        /// <summary>
        /// The field order and 16-bit sizes match the Win32 SYSTEMTIME layout that SetSystemTime
        /// takes by reference.
        /// </summary>
        public struct SYSTEMTIME {
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
        private static AlertForm _alertForm;
        private static System.Windows.Forms.NotifyIcon _notifyIcon;
        private static EventService _eventService;
        private static CalendarService _calendarService;
        /// <summary>
        /// Named after the AppName setting and created unowned; Main takes it to keep a second
        /// instance from running.
        /// </summary>
        private static Mutex _singleApp = new Mutex(false, Properties.Settings.Default.AppName);
        /// <summary>
        /// Limits the connection balloon to once per run of failures. A successful retry or a
        /// manual update sets it again.
        /// </summary>
        private static bool _showConnectionBalloon = true;
        /// <summary>
        /// Created in Main with a five-minute interval; it is started only after a failure balloon.
        /// </summary>
        private static System.Timers.Timer _checkInternetConnectionTimer;
        #endregion
       
        [DllImport("kernel32.dll", SetLastError=true)]
        public static extern bool SetSystemTime([In] ref SYSTEMTIME st);

        /// <summary>
        /// Runs on a thread-pool thread. If Start fails again, the failure is posted to the UI
        /// thread, where the cleared flag keeps the balloon hidden. On success the flag is set
        /// again and retrying ends.
        /// </summary>
        private static void _checkInternetConnectionTimer_Elapsed(object sender, ElapsedEventArgs e) {
            _eventService.Start();
            if(_eventService.State == EventServiceState.Started) {
                _showConnectionBalloon = true;
                _checkInternetConnectionTimer.Stop();
            }
        }

        private static void _eventService_ExceptionOccured(object sender, AsyncCompletedEventArgs e) {
            // Only a notification that carries an error counts.
            if(_showConnectionBalloon && e.Error != null) {
                _notifyIcon.ShowBalloonTip(7000, "Google Calendar Reminder",
                    "A connection couldn't be established with the Google Calendar service. Check your internet connection.",
                    ToolTipIcon.Error);
                _showConnectionBalloon = false;
                _checkInternetConnectionTimer.Start();
            }
        }

        /// <summary>
        /// Shows the alert form only when it holds events. Sound is turned off for this manual show
        /// and turned back on afterwards, so automatic shows still play it.
        /// </summary>
        private static void _notifyIcon_DoubleClick(object sender, EventArgs e) {
            if(_alertForm.Subscriber.Events.Count > 0) {
                _alertForm.PlaySoundOnShown = false;
                _alertForm.Show();
                _alertForm.PlaySoundOnShown = true;
            }
        }

        /// <summary>
        /// Hiding the icon removes it from the notification area. Main also calls this directly
        /// when credential entry is cancelled, before the exit handler is subscribed.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e) {
            _notifyIcon.Visible = false;
        }

        #region ContextMenuStrip.Items Click
        /// <summary>
        /// A cancelled dialog changes nothing. Otherwise the service is stopped, given the new
        /// credentials, which getCredentials has already saved, and started, so the reload uses
        /// them.
        /// </summary>
        private static void changeCredentials_Click(object sender, EventArgs e) {
            GoogleAccountCredentials credentials = getCredentials();
            if(credentials != null) {
                _eventService.Stop();
                _eventService.Service.setUserCredentials(credentials.Username, credentials.Password);
                _eventService.Start();
            }
        }

        private static void quitProgram_Click(object sender, EventArgs e) {
            Application.Exit();
        }

        /// <summary>
        /// Sets the balloon flag again so a failure of this manual refresh is reported even if an
        /// earlier one already was.
        /// </summary>
        private static void updateReminders_Click(object sender, EventArgs e) {
            _showConnectionBalloon = true;
            _eventService.Stop();
            _eventService.Start();
        }

        /// <summary>
        /// The Tag holds the reminder method string. Settings are saved at once, and WhenCalculator
        /// reads this collection on every scan, so the change applies from the next minute tick.
        /// </summary>
        private static void validReminder_CheckedChanged(object sender, EventArgs e) {
            ToolStripMenuItem item = sender as ToolStripMenuItem;

            if(item != null) {
                if(item.Checked) {
                    GoogleCalendarReminder.Properties.Settings.Default.ValidReminders.Add(item.Tag as string);
                } else {
                    GoogleCalendarReminder.Properties.Settings.Default.ValidReminders.Remove(item.Tag as string);
                }
                GoogleCalendarReminder.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Adds or deletes the Run registry value to match the item's new checked state.
        /// </summary>
        private static void startupWithWindows_CheckedChanged(object sender, EventArgs e) {
            StartupManager.StartWithWindows = (sender as ToolStripMenuItem).Checked;
        }
        #endregion

        /// <summary>
        /// Asks only on the first run; FirstStartup is cleared and saved whatever the answer.
        /// </summary>
        private static void checkAutoStartup() {
            if(GoogleCalendarReminder.Properties.Settings.Default.FirstStartup) {
                DialogResult dr =
                    MessageBox.Show("Would you like Google Calendar Reminder to startup with Windows?", "Automatic Startup",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                if(dr == DialogResult.Yes) {
                    StartupManager.StartWithWindows = true;
                }
                GoogleCalendarReminder.Properties.Settings.Default.FirstStartup = false;
                GoogleCalendarReminder.Properties.Settings.Default.Save();
            }
        }

        private static void createNotifyIcon() {
            _notifyIcon = new NotifyIcon();
            _notifyIcon.Icon = Properties.Resources.Calendar;
            _notifyIcon.Text = "Google Calendar Reminder";
            _notifyIcon.Visible = true;

            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();

            _notifyIcon.DoubleClick += new EventHandler(_notifyIcon_DoubleClick);

            ToolStripMenuItem updateRemindersItem = new ToolStripMenuItem("Update reminders", Properties.Resources.Refresh);
            updateRemindersItem.Click += new EventHandler(updateReminders_Click);

            ToolStripMenuItem changeCredentialsItem = new ToolStripMenuItem("Change credentials...", Properties.Resources.EditInformation);
            changeCredentialsItem.Click += new EventHandler(changeCredentials_Click);

            ToolStripMenuItem startupWithWindowsItem = new ToolStripMenuItem("Startup with Windows");
            startupWithWindowsItem.CheckOnClick = true;
            startupWithWindowsItem.Checked = StartupManager.StartWithWindows;
            startupWithWindowsItem.CheckedChanged += new EventHandler(startupWithWindows_CheckedChanged);

            ToolStripSeparator remindersSeparator = new ToolStripSeparator();

            ToolStripMenuItem validRemindersItem = new ToolStripMenuItem("Valid reminders");
            ToolStripMenuItem reminderItem;
            // Builds one checkable item per static public field of ReminderMethods, with the field
            // name as text and the field value as Tag. For a static field, the object passed to
            // GetValue is ignored.
            foreach(var field in typeof(ReminderMethods).GetFields()) {
                if(field.IsStatic) {
                    reminderItem = new ToolStripMenuItem(field.Name);
                    reminderItem.Tag = field.GetValue(field);
                    reminderItem.CheckOnClick = true;
                    // The cast expects each field value to be a string; the item starts checked
                    // when that string is in ValidReminders.
                    reminderItem.Checked = Properties.Settings.Default.ValidReminders.Contains((string)reminderItem.Tag);
                    reminderItem.CheckedChanged += new EventHandler(validReminder_CheckedChanged);
                    validRemindersItem.DropDownItems.Add(reminderItem);
                }
            }

            ToolStripSeparator quitSeparator = new ToolStripSeparator();

            ToolStripMenuItem quitItem = new ToolStripMenuItem("Quit");
            quitItem.Click += new EventHandler(quitProgram_Click);

            // The order here is the order shown in the menu: update, credentials, autostart,
            // reminder methods, then quit.
            contextMenuStrip.Items.AddRange(new ToolStripItem[] { 
            updateRemindersItem,
            changeCredentialsItem,
            startupWithWindowsItem,
            remindersSeparator,
            validRemindersItem,
            quitSeparator,
            quitItem});

            _notifyIcon.ContextMenuStrip = contextMenuStrip;
        }

        /// <summary>
        /// Keeps showing the dialog until SaveCredentials accepts the entry. An
        /// InvalidCredentialsException shows it again, and Cancel returns null at once.
        /// </summary>
        private static GoogleAccountCredentials getCredentials() {
            bool credentialsDone = false;

            GoogleAccountCredentials googleAccountCredentials = null;

            GoogleCalendarReminder.gui.CredentialForm cf = new CredentialForm();

            while(!credentialsDone) {
                if(cf.ShowDialog(_alertForm) == DialogResult.OK) {
                    googleAccountCredentials = new GoogleAccountCredentials(cf.Username, cf.Password);

                    try {
                        CredentialManager.SaveCredentials(googleAccountCredentials);
                        credentialsDone = true;
                    } catch (InvalidCredentialsException) { }
                } else {
                    return null;
                }
            }

            return googleAccountCredentials;
        }

        #region Main
        [STAThread]
        static void Main() {
            // Waits up to five seconds for the mutex; if another instance still holds it, this one
            // exits without any UI.
            if(!_singleApp.WaitOne(TimeSpan.FromSeconds(5.0), false))
                return;

            // Set project-wide values
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Check startup options
            checkAutoStartup();

            // 5 * 60 * 1000 = 300000 ms, five minutes. The timer is not started here.
            _checkInternetConnectionTimer = new System.Timers.Timer(5 * 60 * 1000);
            _checkInternetConnectionTimer.AutoReset = true;
            _checkInternetConnectionTimer.Elapsed += new ElapsedEventHandler(_checkInternetConnectionTimer_Elapsed);

            // Setup service; it posts its events to this thread's context, so the Windows Forms
            // one is set first.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The context is set first because the EventService constructor captures it for its
            // notifications.
            _eventService = new EventService();

            // Setup the calendar service
            _calendarService = new CalendarService(Properties.Settings.Default.AppName);
            _eventService.Service = _calendarService;

            // Setup UI
            _alertForm = new AlertForm(new EventServiceSubscriber(_eventService));
            createNotifyIcon();
            
            try {
                // When retrieval throws InvalidCredentialsException, the user is prompted; Cancel
                // hides the icon and ends Main before the message loop starts.
                GoogleAccountCredentials credentials = CredentialManager.RetrieveCredentials();
                _calendarService.setUserCredentials(credentials.Username, credentials.Password);
            } catch (InvalidCredentialsException) {
                GoogleAccountCredentials googleAccountCredentials = getCredentials();
                if(googleAccountCredentials == null) {
                    // Called directly because Application.ApplicationExit is subscribed only
                    // further down and no loop is running yet.
                    Application_ApplicationExit(null, EventArgs.Empty);
                    return;
                }
                _calendarService.setUserCredentials(googleAccountCredentials.Username, googleAccountCredentials.Password);
            }

            // Subscribe to the event service
            _eventService.ExceptionOccured += new EventHandler<AsyncCompletedEventArgs>(_eventService_ExceptionOccured);
            // The first reload runs synchronously here, on the UI thread.
            _eventService.Start();

            // Subscribe to run on exit so we can clear the notification area
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);

            // Run
            Application.Run();
        }
        #endregion      
    }
}
