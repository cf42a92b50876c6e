/*
 * Wraps a calendar reminder, translating its delivery method into the ReminderMethods strings and
 * exposing its minute offset unchanged.
 */
using Google.GData.Extensions;
using System;

namespace GoogleCalendarReminder
{
    public class ReminderWrapper
    {
        private Reminder _reminder;

        public ReminderWrapper(Reminder reminder)
        {
            if (reminder == null)
            {
                throw new ArgumentNullException("Arguments can't be null.");
            }

            _reminder = reminder;
        }

        public string Method
        {
            get
            {
                switch (_reminder.Method)
                {
                    case Reminder.ReminderMethod.alert:
                        return ReminderMethods.Alert;
                    case Reminder.ReminderMethod.email:
                        return ReminderMethods.Email;
                    case Reminder.ReminderMethod.sms:
                        return ReminderMethods.Sms;
                    default:
                        // Any method value other than alert, email or sms is reported as Sms, so
                        // the property never returns null.
                        return ReminderMethods.Sms;
                }
            }
        }

        public int Minutes
        {
            get
            {
                // The value is returned as the underlying reminder stores it, with no unit
                // conversion.
                return _reminder.Minutes;
            }
        }
    }
}
