// Stand-in for the GData .NET client's Google.GData.Calendar namespace: it queries a calendar
// feed over HTTP and parses the Atom feed that comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Google.GData.Client;
using Google.GData.Extensions;

namespace Google.GData.Calendar
{
    public class CalendarService
    {
        private string _applicationName;
        private string _authorization;

        public CalendarService(string applicationName)
        {
            _applicationName = applicationName;
        }

        public void setUserCredentials(string username, string password)
        {
            // Sent with every request, as a sign-in token would be.
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        /// <summary>
        /// Gets the events of the query's feed and time range; any failure is thrown as a
        /// LoggedException.
        /// </summary>
        public EventFeed Query(EventQuery query)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(query.Uri);
                request.UserAgent = _applicationName;
                request.Headers[HttpRequestHeader.Authorization] = _authorization;

                using (WebResponse response = request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    return new EventFeed(XDocument.Load(stream));
                }
            }
            catch (Exception e)
            {
                throw new LoggedException("The calendar query failed: " + e.Message, e);
            }
        }
    }

    public class EventQuery
    {
        private string _feedUrl;

        public EventQuery(string feedUrl)
        {
            _feedUrl = feedUrl;
        }

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        /// <summary>
        /// The feed address with the time range; a bound that is not set is left to the server.
        /// </summary>
        internal string Uri
        {
            get
            {
                List<string> range = new List<string>();
                if (StartTime != default(DateTime))
                    range.Add("start-min=" + format(StartTime));
                if (EndTime != default(DateTime))
                    range.Add("start-max=" + format(EndTime));
                return range.Count == 0 ? _feedUrl : _feedUrl + "?" + string.Join("&", range);
            }
        }

        private static string format(DateTime dateTime)
        {
            return System.Uri.EscapeDataString(XmlConvert.ToString(dateTime, XmlDateTimeSerializationMode.Local));
        }
    }

    public class EventFeed
    {
        private static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        private static readonly XNamespace Gd = "http://schemas.google.com/g/2005";

        internal EventFeed(XDocument document)
        {
            Entries = document.Root.Elements(Atom + "entry").Select(parseEntry).ToList();
        }

        /// <summary>
        /// Entries is a plain list of EventEntry in this stub; in the GData client it is an
        /// AtomEntryCollection whose AtomEntry items must be cast to EventEntry.
        /// </summary>
        public List<EventEntry> Entries { get; private set; }

        private static EventEntry parseEntry(XElement entry)
        {
            XElement alternate = entry.Elements(Atom + "link")
                .FirstOrDefault(link => (string)link.Attribute("rel") == "alternate");

            return new EventEntry
            {
                EventId = (string)entry.Element(Atom + "id"),
                Title = new AtomTextConstruct { Text = (string)entry.Element(Atom + "title") },
                Content = new AtomContent { Content = (string)entry.Element(Atom + "content") },
                AlternateUri = alternate == null ? null : new AtomUri { Content = (string)alternate.Attribute("href") },
                Locations = entry.Elements(Gd + "where")
                    .Select(where => new Where { ValueString = (string)where.Attribute("valueString") }).ToList(),
                Times = entry.Elements(Gd + "when").Select(parseWhen).ToList()
            };
        }

        /// <summary>
        /// This stub's ReminderMethod has only three values, fewer than the GData client's enum.
        /// Any other method name makes Enum.Parse throw, and Query turns that into a
        /// LoggedException.
        /// </summary>
        private static When parseWhen(XElement when)
        {
            return new When
            {
                StartTime = XmlConvert.ToDateTime((string)when.Attribute("startTime"), XmlDateTimeSerializationMode.Local),
                EndTime = XmlConvert.ToDateTime((string)when.Attribute("endTime"), XmlDateTimeSerializationMode.Local),
                Reminders = when.Elements(Gd + "reminder").Select(reminder => new Reminder
                {
                    Method = (Reminder.ReminderMethod)Enum.Parse(typeof(Reminder.ReminderMethod), (string)reminder.Attribute("method")),
                    Minutes = (int)reminder.Attribute("minutes")
                }).ToList()
            };
        }
    }

    public class EventEntry
    {
        public string EventId { get; set; }
        public AtomTextConstruct Title { get; set; }
        public AtomContent Content { get; set; }
        public AtomUri AlternateUri { get; set; }
        public List<Where> Locations { get; set; }
        public List<When> Times { get; set; }
    }
}
