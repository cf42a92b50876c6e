/*
 * Round-trips credentials through CredentialManager and the real user settings, and checks both
 * refusals: an empty field on save and empty stored values on retrieve. These tests write shared
 * settings, which is one reason the assembly runs tests one at a time.
 */
using GoogleCalendarReminder.Properties;
using Xunit;

namespace GoogleCalendarReminder.Tests
{
    public class CredentialManagerTests
    {
        [Fact]
        public void SavedCredentialsAreRetrievedWithTheirPasswordProtected()
        {
            CredentialManager.SaveCredentials(new GoogleAccountCredentials("alice", "secret"));

            GoogleAccountCredentials credentials = CredentialManager.RetrieveCredentials();
            Assert.Equal("alice", credentials.Username);
            Assert.Equal("secret", credentials.Password);
            // The stored setting holds the Base64 of the protected bytes, so the plain password
            // must not appear in it.
            Assert.DoesNotContain("secret", Settings.Default.Password);
        }

        [Fact]
        public void AnEmptyFieldIsRefused()
        {
            Assert.Throws<InvalidCredentialsException>(() =>
                CredentialManager.SaveCredentials(new GoogleAccountCredentials("alice", "")));
        }

        [Fact]
        public void NothingKeptIsRefused()
        {
            Settings.Default.Username = "";
            Settings.Default.Password = "";

            Assert.Throws<InvalidCredentialsException>(() => CredentialManager.RetrieveCredentials());
        }
    }
}
