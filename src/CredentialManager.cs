/*
 * Saves one account to the application settings and reads it back. SaveCredentials encrypts the
 * UTF-8 password with ProtectedData for the current Windows user and stores it as Base64 next to
 * the plain username. RetrieveCredentials undoes those steps. Both methods throw
 * InvalidCredentialsException when either field is empty.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GoogleCalendarReminder.Properties;

namespace GoogleCalendarReminder {
    /// <summary>
    /// Keeps the account in the user settings, the password protected for the current user.
    /// </summary>
    public class CredentialManager {
        public static void SaveCredentials(GoogleAccountCredentials credentials) {
            if(string.IsNullOrEmpty(credentials.Username) || string.IsNullOrEmpty(credentials.Password))
                throw new InvalidCredentialsException("The username and the password can't be empty.");

            byte[] password = ProtectedData.Protect(Encoding.UTF8.GetBytes(credentials.Password), null, DataProtectionScope.CurrentUser);
            Settings.Default.Username = credentials.Username;
            Settings.Default.Password = Convert.ToBase64String(password);
            // Save persists both settings; without it the values are lost when the program exits.
            Settings.Default.Save();
        }

        public static GoogleAccountCredentials RetrieveCredentials() {
            if(string.IsNullOrEmpty(Settings.Default.Username) || string.IsNullOrEmpty(Settings.Default.Password))
                throw new InvalidCredentialsException("No credentials are kept.");

            // Only the same Windows user can unprotect this value. Text that is not Base64 throws
            // FormatException, and bytes that cannot be unprotected throw CryptographicException.
            byte[] password = ProtectedData.Unprotect(Convert.FromBase64String(Settings.Default.Password), null, DataProtectionScope.CurrentUser);
            return new GoogleAccountCredentials(Settings.Default.Username, Encoding.UTF8.GetString(password));
        }
    }
}
