/*
 * Keeps a running list of the events a service reports, ordered by start time. Each EventOccured
 * notification adds or replaces the event by EventId and then re-sorts, so listeners on Events get
 * ListChanged twice per notification.
 */
using System;

namespace GoogleCalendarReminder
{
    public class EventServiceSubscriber
    {
        private EventService _service;
        private EventEntryWrapperCollection _eventCollection;
        private Comparison<EventEntryWrapper> _comparison;

        private void _service_EventOccured(object sender, EventEntryWrapperEventArgs e)
        {
            _eventCollection.Add(e.Event);
            _eventCollection.Sort(_comparison);
        }

        private int compare(EventEntryWrapper l, EventEntryWrapper r)
        {
            // Events are ordered by the start of their first time, so every event received needs
            // at least one When. An event starting at 09:00 sorts before one starting at 10:00.
            return l.Times[0].StartTime.CompareTo(r.Times[0].StartTime);
        }

        public EventServiceSubscriber(EventService service)
        {
            if (service == null)
            {
                throw new ArgumentNullException("Parameters can't be null.");
            }

            _eventCollection = new EventEntryWrapperCollection();
            _comparison = new Comparison<EventEntryWrapper>(compare);

            _service = service;
            _service.EventOccured += new EventHandler<EventEntryWrapperEventArgs>(_service_EventOccured);
        }

        public EventEntryWrapperCollection Events
        {
            get
            {
                return _eventCollection;
            }
        }
    }
}
