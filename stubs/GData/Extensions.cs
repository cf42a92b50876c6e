// Stand-in for the GData .NET client's Google.GData.Extensions namespace: the gd: elements of an event.
using System;
using System.Collections.Generic;

namespace Google.GData.Extensions
{
    /// <summary>
    /// A gd:when: one occurrence of an event, in local time, with its gd:reminder children.
    /// </summary>
    public class When
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public List<Reminder> Reminders { get; set; }
    }

    public class Reminder
    {
        public enum ReminderMethod
        {
            alert,
            email,
            sms
        }

        public ReminderMethod Method { get; set; }
        public int Minutes { get; set; }
    }

    /// <summary>
    /// A gd:where: the place of an event.
    /// </summary>
    public class Where
    {
        public string ValueString { get; set; }
    }
}
