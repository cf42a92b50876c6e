using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace GoogleCalendarReminder.gui
{
    /// <summary>
    /// Lists the events whose reminders fired and shows itself, with a sound, when one fires.
    /// </summary>
    public class AlertForm : Form
    {
        private EventServiceSubscriber _subscriber;
        private EventListBox _eventListBox;
        private bool _playSoundOnShown = true;

        /// <summary>
        /// Reminders fire on timer threads, so the window is shown on its own thread.
        /// </summary>
        private void Events_ListChanged(object sender, EventArgs e) {
            if(this.InvokeRequired) {
                this.BeginInvoke(new EventHandler(Events_ListChanged), new object[] { sender, e });
                return;
            }

            this.Show();
            this.Activate();
        }

        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            // Checked while Show() runs, so Program can silence its own Show() call.
            if(this.Visible && PlaySoundOnShown)
                SystemSounds.Asterisk.Play();
        }

        /// <summary>
        /// Closing only hides the window, because Program shows the same instance again.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e) {
            base.OnFormClosing(e);
            if(e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                this.Hide();
            }
        }

        public AlertForm(EventServiceSubscriber subscriber) {
            _subscriber = subscriber;

            this.Text = "Reminders";
            this.ClientSize = new Size(400, 300);
            this.StartPosition = FormStartPosition.CenterScreen;

            _eventListBox = new EventListBox();
            _eventListBox.Dock = DockStyle.Fill;
            this.Controls.Add(_eventListBox);
            _eventListBox.DataSource = _subscriber.Events;

            _subscriber.Events.ListChanged += new EventHandler(Events_ListChanged);

            // The handle is made now, on this thread, so that the changes made on timer threads
            // are marshalled to it.
            this.CreateHandle();
        }

        public EventServiceSubscriber Subscriber {
            get { return _subscriber; }
        }

        public bool PlaySoundOnShown {
            get { return _playSoundOnShown; }
            set { _playSoundOnShown = value; }
        }
    }
}
