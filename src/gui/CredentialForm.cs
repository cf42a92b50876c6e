/*
 * A fixed-size modal dialog that collects a username and a masked password. Its OK and Cancel
 * buttons close it by setting DialogResult, and the caller then reads Username and Password
 * exactly as typed, unchecked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GoogleCalendarReminder.gui
{
    /// <summary>
    /// Asks for the calendar account; ShowDialog gives OK or Cancel.
    /// </summary>
    public class CredentialForm : Form
    {
        private TextBox _usernameTextBox;
        private TextBox _passwordTextBox;

        public CredentialForm() {
            this.Text = "Calendar account";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(280, 110);

            Label usernameLabel = new Label { Text = "Username:", Location = new Point(10, 13), AutoSize = true };
            _usernameTextBox = new TextBox { Location = new Point(90, 10), Width = 180 };

            Label passwordLabel = new Label { Text = "Password:", Location = new Point(10, 43), AutoSize = true };
            _passwordTextBox = new TextBox { Location = new Point(90, 40), Width = 180, UseSystemPasswordChar = true };

            // Setting DialogResult on each button makes a click close the dialog with that result,
            // so no click handler is needed.
            Button okButton = new Button { Text = "OK", Location = new Point(114, 75), DialogResult = DialogResult.OK };
            Button cancelButton = new Button { Text = "Cancel", Location = new Point(195, 75), DialogResult = DialogResult.Cancel };

            // AcceptButton and CancelButton let Enter click OK and Escape click Cancel from either
            // text box.
            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
            this.Controls.AddRange(new Control[] {
                usernameLabel, _usernameTextBox, passwordLabel, _passwordTextBox, okButton, cancelButton });
        }

        /// <summary>
        /// Returns the raw text, which may be empty; empty values are refused only later, by
        /// CredentialManager.SaveCredentials.
        /// </summary>
        public string Username {
            get { return _usernameTextBox.Text; }
        }

        public string Password {
            get { return _passwordTextBox.Text; }
        }
    }
}
