using System;

namespace GoogleCalendarReminder {
    /// <summary>
    /// The window of events that EventService loads each hour. A reminder can be set up to four
    /// weeks ahead, so the window ends four weeks and one hour (the next reload) after its start.
    /// </summary>
    public class DateTimeFormatter {
        private DateTime _startTime;

        public DateTimeFormatter(DateTime dateTime) {
            _startTime = dateTime;
        }

        public DateTime StartTime {
            get { return _startTime; }
        }

        public DateTime EndTime {
            get { return _startTime.AddDays(28).AddHours(1); }
        }
    }
}
