/*
 * Wraps one occurrence time of an event, exposing its start and end and copying its reminders into
 * ReminderWrapper objects once at construction. Start and end are read from the underlying When on
 * each access, while Reminders stays the snapshot taken in the constructor.
 */
using Google.GData.Extensions;
using System;
using System.Collections.Generic;

namespace GoogleCalendarReminder
{
    public class WhenWrapper
    {
        private When _when;
        private ReminderWrapper[] _reminders;

        public WhenWrapper(When when)
        {
            if (when == null)
            {
                throw new ArgumentNullException("Arguments can't be null.");
            }

            _when = when;
            // The list is presized to the reminder count, and its order follows the When's own
            // list.
            var reminderList = new List<ReminderWrapper>(_when.Reminders.Count);
            foreach (Reminder reminder in _when.Reminders)
            {
                reminderList.Add(new ReminderWrapper(reminder));
            }
            
            _reminders = reminderList.ToArray();
        }

        public DateTime EndTime
        {
            get
            {
                return _when.EndTime;
            }
        }

        public ReminderWrapper[] Reminders
        {
            get
            {
                return _reminders;
            }
        }

        public DateTime StartTime
        {
            get
            {
                return _when.StartTime;
            }
        }
    }
}
