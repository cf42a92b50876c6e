/*
 * Decides whether any accepted reminder on one event time falls in the same minute as a given
 * moment.
 */
using System;

namespace GoogleCalendarReminder
{
    public class WhenCalculator
    {
        public static bool IsReminderNow(WhenWrapper when, DateTime dateTime) {
            DateTime dt;

            foreach(ReminderWrapper reminder in when.Reminders) {
                // Reminder moment = start minus the reminder's minutes; for example, a 14:30 start
                // with a 10-minute reminder gives 14:20.
                dt = when.StartTime.Subtract(new TimeSpan(0, reminder.Minutes, 0));

                // Reminders whose method is not in the ValidReminders setting are skipped.
                if(GoogleCalendarReminder.Properties.Settings.Default.ValidReminders.Contains(reminder.Method)) {
                    // Compares minute, hour, day, month and year and ignores seconds, so any
                    // moment from 14:20:00 to 14:20:59 on that date matches. The first match
                    // returns true.
                    if(dateTime.Minute.Equals(dt.Minute) &&
                        dateTime.Hour.Equals(dt.Hour) &&
                        dateTime.Day.Equals(dt.Day) &&
                        dateTime.Month.Equals(dt.Month) &&
                        dateTime.Year.Equals(dt.Year))
                        return true;
                }
            }
            return false;
        }
    }
}
