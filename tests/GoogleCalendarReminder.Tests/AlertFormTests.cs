/*
 * Checks that reminders fired off the test thread still show the AlertForm and fill its list.
 * Start runs on a pool thread while the test thread pumps the form's messages.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GoogleCalendarReminder.gui;
using Xunit;

namespace GoogleCalendarReminder.Tests
{
    public class AlertFormTests
    {
        [Fact]
        public void RemindersFiredOnAnotherThreadShowTheFormWithTheirEventsInStartOrder()
        {
            EventService service = Calendar.NewService(Calendar.Password);
            AlertForm form = new AlertForm(new EventServiceSubscriber(service));
            EventListBox listBox = form.Controls.OfType<EventListBox>().Single();

            using (new Calendar(
                Calendar.EntryDueNow("Later", "alert", 15),
                Calendar.EntryDueNow("Sooner", "alert", 10)))
            {
                // Started off this thread, as the timers fire; this thread runs the form.
                Task start = Task.Run(() => service.Start());
                // Pump gives up after ten seconds, so a form that never shows fails the asserts
                // below instead of hanging the test.
                Calendar.Pump(() => start.IsCompleted && form.Visible);
                service.Stop();
            }

            Assert.True(form.Visible);
            // Later starts 15 minutes from now and Sooner 10, so start order puts Sooner first
            // although the calendar serves it second.
            Assert.Equal(new[] { "Sooner", "Later" }, listBox.Items.Cast<EventEntryWrapper>().Select(e => e.Title));
            form.Dispose();
        }
    }
}
