using System;

namespace GoogleCalendarReminder {
    /// <summary>
    /// Thrown when credentials are empty or when none are kept.
    /// </summary>
    public class InvalidCredentialsException : Exception {
        public InvalidCredentialsException(string message)
            : base(message) {
        }
    }
}
