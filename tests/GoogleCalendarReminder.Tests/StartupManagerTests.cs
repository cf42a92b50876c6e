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
        }
    }
}
