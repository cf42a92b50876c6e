/*
 * Reads and writes a per-user Run registry value that has Windows launch this executable at logon.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace GoogleCalendarReminder
{
    public class StartupManager {
        private static readonly string _keyName = "Google Calendar Reminder";

        /// <summary>
        /// Opened, or created, once when the type is first used, and kept open with write access
        /// for the whole run.
        /// </summary>
        private static RegistryKey _runKey = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run");

        public static bool StartWithWindows {
            get { 
                object keyValue = _runKey.GetValue(_keyName);

                // Counts as enabled only when the stored path exactly equals this executable's
                // path; a value pointing anywhere else reads as false.
                if(keyValue == null || 
                    !keyValue.ToString().Equals(Application.ExecutablePath))
                    return false;
                
                return true; 
            }
            set { 
                // Passing false to DeleteValue means a value that is already missing does not
                // throw.
                if(value) _runKey.SetValue(_keyName, Application.ExecutablePath);
                else _runKey.DeleteValue(_keyName, false);
            }
        }
    }
}
