using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Google.GData.Calendar;
using GoogleCalendarReminder.Properties;
using Xunit;

// The tests share the calendar port and the user settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoogleCalendarReminder.Tests
{
    /// <summary>
    /// Serves a feed through the calendar stand-in on the port of the FeedUrl setting.
    /// </summary>
    public sealed class Calendar : IDisposable
    {
        public const string Username = "alice";
        public const string Password = "secret";

        private readonly string _feedFile = Path.GetTempFileName();
        private readonly CalendarServer.CalendarServer _server;

        public Calendar(params string[] entries)
        {
            File.WriteAllText(_feedFile,
                "<feed xmlns='http://www.w3.org/2005/Atom' xmlns:gd='http://schemas.google.com/g/2005'>" +
                string.Concat(entries) + "</feed>");
            _server = new CalendarServer.CalendarServer(_feedFile, Username, Password, new Uri(Settings.Default.FeedUrl).Port);
            _server.Start();
        }

        /// <summary>
        /// An event whose one reminder falls due in the current minute.
        /// </summary>
        public static string EntryDueNow(string title, string method, int minutes)
        {
            DateTime start = DateTime.Now.AddMinutes(minutes);
            return "<entry><id>" + title + "</id><title>" + title + "</title><content/><gd:where valueString='Room 2'/>" +
                "<gd:when startTime='" + XmlConvert.ToString(start, XmlDateTimeSerializationMode.Local) +
                "' endTime='" + XmlConvert.ToString(start.AddHours(1), XmlDateTimeSerializationMode.Local) + "'>" +
                "<gd:reminder method='" + method + "' minutes='" + minutes + "'/></gd:when></entry>";
        }

        /// <summary>
        /// A service joined as Program joins it, with only Alert reminders valid: it posts its events
        /// to this thread's messages. Made before the entries: near the end of a minute it waits for
        /// the next one, so that the reminders of the entries made next are still due when it starts.
        /// </summary>
        public static EventService NewService(string password)
        {
            if (DateTime.Now.Second > 45)
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);

            Settings.Default.ValidReminders = new StringCollection { ReminderMethods.Alert };
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            EventService service = new EventService();
            service.Service = new CalendarService(Settings.Default.AppName);
            service.Service.setUserCredentials(Username, password);
            return service;
        }

        /// <summary>
        /// Runs this thread's messages until the condition holds or ten seconds pass.
        /// </summary>
        public static void Pump(Func<bool> until)
        {
            DateTime timeout = DateTime.Now.AddSeconds(10);
            while (!until() && DateTime.Now < timeout)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            _server.Stop();
            File.Delete(_feedFile);
        }
    }
}
