/*
 * Wraps one EventEntryWrapper as event arguments, so a handler of a reminder notification can read
 * which calendar entry it concerns.
 */
using System;

namespace GoogleCalendarReminder {
    public class EventEntryWrapperEventArgs : EventArgs {
        private EventEntryWrapper _event;

        public EventEntryWrapperEventArgs(EventEntryWrapper e) {
            _event = e;
        }

        public EventEntryWrapper Event {
            get { return _event; }
        }
    }
}
