/*
 * Switches StartWithWindows on, then off, then off again, reading it back after each set, and
 * leaves it off at the end.
 */
using Xunit;

namespace GoogleCalendarReminder.Tests
{
    public class StartupManagerTests
    {
        [Fact]
        public void StartWithWindowsIsSwitchedOnAndOff()
        {
            StartupManager.StartWithWindows = true;
            Assert.True(StartupManager.StartWithWindows);

            StartupManager.StartWithWindows = false;
            Assert.False(StartupManager.StartWithWindows);

            // Switching off once more, with no Run value left, does nothing.
            StartupManager.StartWithWindows = false;
            Assert.False(StartupManager.StartWithWindows);
        }
    }
}
