using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Google.GData.Client;
using Xunit;

namespace GoogleCalendarReminder.Tests
{
    public class EventServiceTests
    {
        [Fact]
        public void StartFiresTheValidRemindersDueNowInTheFourWeekWindow()
        {
            EventService service = Calendar.NewService(Calendar.Password);
            List<string> fired = new List<string>();
            service.EventOccured += (sender, e) => fired.Add(e.Event.Title);

            using (new Calendar(
                Calendar.EntryDueNow("Standup", "alert", 10),
                Calendar.EntryDueNow("Review", "email", 10),
                Calendar.EntryDueNow("Offsite", "alert", 4 * 7 * 24 * 60)))
            {
                service.Start();
                service.Stop();
            }

            // Review is dropped because only Alert reminders are valid. Offsite starts 40320
            // minutes (28 days) from now with a reminder of the same length, so it is due now and
            // still lies inside the 28-day-plus-one-hour window.
            Assert.Equal(new[] { "Standup", "Offsite" }, fired);
        }

        [Fact]
        public void StartFailsWhenTheCalendarIsDownOrRefusesTheAccount()
        {
            // The calendar refuses a wrong password once it is running; before that no server
            // listens at all, so both starts below fail.
            EventService service = Calendar.NewService("wrong");
            int failures = 0;
            service.ExceptionOccured += (sender, e) => { if (e.Error is LoggedException) failures++; };

            service.Start();
            Calendar.Pump(() => failures == 1);
            Assert.Equal(1, failures);
            Assert.Equal(EventServiceState.Stopped, service.State);

            using (new Calendar(Calendar.EntryDueNow("Standup", "alert", 10)))
            {
                service.Start();
                Calendar.Pump(() => failures == 2);
            }
            Assert.Equal(2, failures);
            Assert.Equal(EventServiceState.Stopped, service.State);
        }

        [Fact]
        public void StartAfterAFailedHourlyReloadStarts()
        {
            EventService service = Calendar.NewService(Calendar.Password);
            int failures = 0;
            service.ExceptionOccured += (sender, e) => failures++;

            using (new Calendar(Calendar.EntryDueNow("Standup", "alert", 10)))
            {
                service.Start();
            }
            // The hourly reload, brought forward, fails on its timer thread while the calendar is down.
            System.Timers.Timer hourTimer = (System.Timers.Timer)typeof(EventService)
                .GetField("_hourTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
            // With the first Calendar disposed, shortening the private hourly timer to 100 ms
            // makes the reload run almost at once against no server.
            hourTimer.Interval = 100;
            Calendar.Pump(() => failures == 1);
            Assert.Equal(EventServiceState.Stopped, service.State);

            using (new Calendar(Calendar.EntryDueNow("Standup", "alert", 10)))
            {
                service.Start();
                Assert.Equal(EventServiceState.Started, service.State);
                service.Stop();
            }
            // Still one: the second Start, with the calendar back, raised nothing.
            Assert.Equal(1, failures);
        }

        [Fact]
        public void ResumeAfterAPauseTickScansAgain()
        {
            EventService service = Calendar.NewService(Calendar.Password);
            int fired = 0;
            service.EventOccured += (sender, e) => fired++;
            bool paused = false, resumed = false;
            service.Paused += (sender, e) => paused = true;
            service.Resumed += (sender, e) => resumed = true;

            using (new Calendar(Calendar.EntryDueNow("Standup", "alert", 10)))
            {
                service.Start();
            }
            Assert.Equal(1, fired);

            service.Pause();
            Assert.Equal(EventServiceState.Paused, service.State);
            Thread.Sleep(500);
            service.Resume();
            service.Stop();

            Calendar.Pump(() => paused && resumed);
            // The count reaches two with the calendar gone, so Resume rescans the events Start
            // already loaded and fires the reminder that is still due this minute.
            Assert.Equal(2, fired);
            Assert.True(paused && resumed);
        }
    }
}
