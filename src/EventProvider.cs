/*
 * Fetches calendar entries from the feed address in application settings by querying a
 * CalendarService for a time window, and copies the returned feed entries into an array.
 */
using System;
using System.Collections.Generic;
using Google.GData.Calendar;

namespace GoogleCalendarReminder {
    public class EventProvider {
        private static readonly string _feedUrl = Properties.Settings.Default.FeedUrl;

        /// <summary>
        /// Builds a fresh EventQuery and passes on whatever StartTime and EndTime it already
        /// carries, so this overload sets no window of its own.
        /// </summary>
        public static EventEntry[] GetEvents(CalendarService service) {
            EventQuery q = new EventQuery(_feedUrl);

            return GetEvents(service, q.StartTime, q.EndTime);
        }

        public static EventEntry[] GetEvents(CalendarService service, DateTime startTime, DateTime endTime) {
            EventQuery q = new EventQuery(_feedUrl);
            q.StartTime = startTime;
            q.EndTime = endTime;

            EventFeed eventFeed = service.Query(q);

            // The list is sized to the entry count up front, so copying the entries never has to
            // grow it.
            List<EventEntry> eventList = new List<EventEntry>(eventFeed.Entries.Count);

            foreach(EventEntry eventEntry in eventFeed.Entries) {
                eventList.Add(eventEntry);
            }
            return eventList.ToArray();
        }
    }
}
