/*
 * Lifecycle states of EventService; Stopped is listed first, so it is the default value.
 */
namespace GoogleCalendarReminder {
    public enum EventServiceState {
        Stopped,
        Started,
        Paused
    }
}
