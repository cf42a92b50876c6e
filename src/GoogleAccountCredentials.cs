/*
 * An immutable username and password pair. CredentialManager builds one when reading the settings
 * and checks one for empty fields before saving it.
 */
namespace GoogleCalendarReminder {
    /// <summary>
    /// The calendar account the service signs in with.
    /// </summary>
    public class GoogleAccountCredentials {
        private string _username;
        private string _password;

        public GoogleAccountCredentials(string username, string password) {
            _username = username;
            _password = password;
        }

        public string Username {
            get { return _username; }
        }

        public string Password {
            get { return _password; }
        }
    }
}
