/*
 * Static UI and text helpers shared across the app: Coding4Fun prompts and toasts, short-lived
 * system tray status text, and cleanup and formatting of names and sizes. TrayMessage keeps its
 * indicator and hide timer in static fields. Each call replaces the indicator and stops any
 * pending timer, so the newest message wins. The timer later hides the text and restores the tray
 * visibility captured when the class was first used.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Coding4Fun.Toolkit.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;

namespace TorroRa
{
    class LZGlobals
    {
        public static string AppName = "Picture Password";
        /// <summary>
        /// Read once, when the static fields first initialize. TrayMessage's timer restores the
        /// tray to this value, not to whatever it was before each message.
        /// </summary>
        public static bool defaultIsVisiable = SystemTray.IsVisible;

        /// <summary>
        /// Shared between calls, so a timer tick hides whichever indicator is current.
        /// </summary>
        private static ProgressIndicator progressIndicator;
        private static DispatcherTimer hideTimer;
        private static EventHandler h;


        public static string CleanInput(string strIn)
        {
            // Replace invalid characters with underscores.
            try
            {
                // Every character that is not a word character, period, @ or hyphen becomes an
                // underscore, so "my file!.txt" becomes "my_file_.txt". A null input makes
                // Regex.Replace throw, and the catch returns an empty string.
                return Regex.Replace(strIn, @"[^\w\.@-]", "_");
            }
            // If replacing invalid characters fails, 
            // treat the input as invalid.
            catch (Exception)
            {
                return String.Empty;
            }
        }

        public static void ShowToast(string Title, string Message = "")
        {
            var toast = new ToastPrompt();
            toast.IsAppBarVisible = true;
            toast.TextWrapping = TextWrapping.Wrap;
            toast.Title = Title;
            // The message is set only when it is non-empty, so a call with only a title leaves the
            // toast's message at its default.
            if (Message != "")
            {
                toast.Message = Message;
            }
            toast.Show();
        }

        public static string DisplayObjectInfo(Object o)
        {
            if (o == null)
                return "NULL";

            StringBuilder builder = new StringBuilder();

            Type reflect = o.GetType();
            builder.Append("Type: " + reflect.Name);
            builder.Append("\r\n\r\nFields:");

            // GetFields and GetProperties with no binding flags list only public members. Each
            // entry becomes a line such as " Int32 X = 3".
            FieldInfo[] fields = reflect.GetFields();

            if (fields.Length > 0)
            {
                foreach (FieldInfo info in fields)
                    builder.Append(String.Format("\r\n {0} = {1}", info.ToString(), info.GetValue(o)));
            }
            else
                builder.Append("\r\n None");

            builder.Append("\r\n\r\nProperties:");

            PropertyInfo[] properties = reflect.GetProperties();

            if (properties.Length > 0)
            {
                foreach (PropertyInfo info in properties)
                    builder.Append(String.Format("\r\n {0} = {1}", info.ToString(), info.GetValue(o, null)));
            }
            else
                builder.Append("\r\n None");

            return builder.ToString();
        }

        public static void MessageBoxShow(string message, string caption, MessageBoxButton btns = MessageBoxButton.OK)
        {
            MessagePrompt messageBox = new MessagePrompt();
            messageBox.Title = caption;
            messageBox.Message = message;
            messageBox.Opacity = 0.8;
            // Only the OK style is supported; OKCancel throws before anything is shown.
            if (btns == MessageBoxButton.OKCancel)
            {
                throw new Exception ("LZException: Create custom msg box instead of calling this func \\m/");
            }
            messageBox.Show();
        }

        public static void MessageBoxShow(string message)
        {
            MessagePrompt messageBox = new MessagePrompt();
            // Same as the three-argument overload, but the caption is always AppName.
            messageBox.Title = LZGlobals.AppName;  // Your application name.
            messageBox.Message = message;
            messageBox.Opacity = 0.8;
            messageBox.Show();
        }

        public static void TrayMessage(string Message, bool IndeterminateIndicator = false, double PIValue = 0.0, bool aliveUntilSleep = false)
        {
            // Forces the tray visible so the text shows even on pages that hide it. A new
            // indicator is built on every call.
            SystemTray.IsVisible = true;
            progressIndicator = new ProgressIndicator();
            progressIndicator.Text = Message;
            progressIndicator.IsIndeterminate = IndeterminateIndicator;
            progressIndicator.Value = PIValue;
            progressIndicator.IsVisible = true;
            SystemTray.ProgressIndicator = progressIndicator;

            // Stops the previous call's timer so it cannot hide this newer message early. When
            // aliveUntilSleep is true, no new timer starts, and the message stays until another
            // call replaces it.
            if (hideTimer != null && hideTimer.IsEnabled == true)
            {
                hideTimer.Stop();
            }

            if (!aliveUntilSleep)
            {
                hideTimer = new DispatcherTimer();
                hideTimer.Interval = new TimeSpan(0, 0, 3);
                // Fires once, 3 seconds later. It clears and hides the current indicator, restores
                // the initial tray visibility, and stops itself.
                hideTimer.Tick += (object s, EventArgs e) => { 
                    if (progressIndicator.IsVisible == true)
                    {
                        progressIndicator.Text = "";
                        progressIndicator.IsIndeterminate = false;
                        progressIndicator.IsVisible = false;
                    }
                    Microsoft.Phone.Shell.SystemTray.IsVisible = LZGlobals.defaultIsVisiable;
                    hideTimer.Stop();
                };
                hideTimer.Start();
            }
        }

        /// <summary>
        /// remove invalide characters from filename
        /// </summary>
        /// <param name="fileName">input filename</param>
        /// <returns>validated filenam</returns>
        public static string ValidateFileName(string fileName)
        {
            // Trimming and then GetFileName drop surrounding spaces and any directory part, so "
            // docs\report.txt " becomes "report.txt". If GetFileName throws, the trimmed string
            // goes on to the replacements below. A null name throws at Trim.
            fileName = fileName.Trim();

            try
            {
                fileName = System.IO.Path.GetFileName(fileName);
            }
            catch (Exception) { }

            // Adds separators, quotes, backtick, colon and pipe to the platform's invalid path
            // characters. For example, "a|b's" becomes "a_b_s".
            char[] invl = new char[] { '/', '\\' , '\'', '\"', '`', ':', '|' };

            foreach (char c in System.IO.Path.GetInvalidPathChars())
            {
                fileName = fileName.Replace(c, '_');
            }
            foreach (char c in invl)
            {
                fileName = fileName.Replace(c, '_');
            }
            return fileName;
        }

        /// <param name="sizeInBytes">size in bytes, negative value return string "unknown"</param>
        /// <returns>visible size string for UI display</returns>
        public static string GetVisibleSizeString(float sizeInBytes)
        {
            string sizeAsString = "";
            string result = "";
            try 
            {
                // Each tier is used below the next power of 1024. For example, 1023 gives "1023
                // Bytes", 1536 gives "1.50 KB", and 3145728 gives "3.00 MB". Values use two
                // decimals in the current culture's format.
                if (sizeInBytes < 0)
                {
                    sizeAsString = "Unknown";
                }
                else if (sizeInBytes < 1024)
                {
                    sizeAsString = sizeInBytes.ToString() + " Bytes";
                }
                else if (sizeInBytes < 1024 * 1024)
                {
                    float sizeInKb = sizeInBytes / 1024f;
                    sizeAsString = sizeInKb.ToString("0.00") + " KB";
                }
                else if (sizeInBytes < 1024 * 1024 * 1024)
                {
                    float sizeInMb = sizeInBytes / 1024f / 1024f;
                    sizeAsString = sizeInMb.ToString("0.00") + " MB";
                }
                else
                {
                    // Reached at 1073741824 bytes (1 GB) or more; there is no larger unit, so 2 TB
                    // shows as "2048.00 GB".
                    float sizeInGb = sizeInBytes / 1024f / 1024f / 1024f;
                    sizeAsString = sizeInGb.ToString("0.00") + " GB";
                }

                result = sizeAsString;
            }
            catch (Exception ex)
            {
                // Any formatting exception returns the fixed text "Error!" instead of being
                // thrown.
                result = "Error!";
            }
            return result;
        }
    }
}
