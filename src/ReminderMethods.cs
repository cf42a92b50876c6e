/*
 * Names the three reminder delivery methods as fixed strings.
 */
using System;

namespace GoogleCalendarReminder
{
    [Serializable]
    public class ReminderMethods
    {
        public const string Alert = "Alert";
        public const string Email = "Email";
        public const string Sms = "Sms";
    }
}
