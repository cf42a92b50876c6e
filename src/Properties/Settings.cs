namespace GoogleCalendarReminder.Properties {
    internal sealed partial class Settings {
        public Settings() {
            // Mono keeps the text of a collection that was changed in place; setting it again
            // makes Save write the change.
            this.SettingsSaving += (sender, e) => this.ValidReminders = this.ValidReminders;
        }
    }
}
