/*
 * Wraps a calendar event entry for reading, replacing null text with an empty string and exposing
 * its times as WhenWrapper objects. The constructor copies each When of the entry into an array
 * once, and each When wrapper copies its own reminders, so later changes to the entry's Times list
 * are not seen through Times. The other properties read the underlying entry on every access.
 */
using Google.GData.Calendar;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GoogleCalendarReminder
{
    public class EventEntryWrapper
    {
        private EventEntry _eventEntry;
        private WhenWrapper[] _times;

        public EventEntryWrapper(EventEntry eventEntry)
        {
            if (eventEntry == null)
            {
                throw new ArgumentNullException("Arguments can't be null.");
            }

            _eventEntry = eventEntry;
            // The list is presized to the entry's time count, and the order of Times follows the
            // entry's own order.
            var whenList = new List<WhenWrapper>(_eventEntry.Times.Count);
            foreach (Google.GData.Extensions.When when in _eventEntry.Times)
            {
                whenList.Add(new WhenWrapper(when));
            }

            _times = whenList.ToArray();
        }

        public string Description
        {
            get
            {
                string description = _eventEntry.Content.Content; 
                if (description != null)
                {
                    return description;
                }
                else
                {
                    // A null body text becomes an empty string, the same rule Location, Title and
                    // Uri follow.
                    return string.Empty;
                }
            }
        }

        public string EventId
        {
            get
            {
                return _eventEntry.EventId;
            }
        }

        public string Location
        {
            get
            {
                // Only the first location is read, so this requires the entry to hold at least one
                // location.
                string location = _eventEntry.Locations[0].ValueString;
                if (location != null)
                {
                    return location;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public string Title
        {
            get
            {
                string title = _eventEntry.Title.Text;
                if (title != null)
                {
                    return title;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public WhenWrapper[] Times
        {
            get
            {
                // The same array is returned each time, so a caller that changes its elements
                // changes what every other caller sees.
                return _times;
            }
        }

        public string Uri
        {
            get
            {
                string uri = _eventEntry.AlternateUri.Content;
                if (uri != null)
                {
                    return uri;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
