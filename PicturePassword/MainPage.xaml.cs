/*
 * Connects a picture-password control (picPass) to the page's buttons and turns its events into
 * user feedback. The button handlers start the set/reset, check and change-picture flows, each
 * with a tray hint, and the results come back later through the control's events. Those results
 * are shown as tray messages or prompts through LZGlobals. On construction the page creates a
 * settings folder in isolated storage, and on load it awaits authentication if a password already
 * exists.
 */
using System;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.IO.IsolatedStorage;
using System.Windows;
using TorroRa;

namespace PicturePassword
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Relative to the application's isolated store, not the device file system.
        /// </summary>
        const string SettingsDir = "root/settings";

        // Constructor
        public MainPage()
        {
            InitializeComponent();
            // Runs before the event subscriptions, so the settings folder exists for the rest of
            // the page's life.
            InitIsolFolders();

            // Outcomes from the control reach the user only through these four handlers.
            picPass.MessageReceivedEventHandler += picPass_MessageReceivedEventHandler;
            picPass.IdentityValidatedEventHandler += picPass_IdentityValidatedEventHandler;
            picPass.PasswordSetEventHandler += picPass_PasswordSetEventHandler;
            picPass.PasswordCheckedEventHandler += picPass_PasswordCheckedEventHandler;
        }

        void picPass_MessageReceivedEventHandler(object sender, EventArgs e)
        {
            // Shows the control's current StatusMessage in a prompt.
            LZGlobals.MessageBoxShow(picPass.StatusMessage, "PicPass Message");
        }

        private void btnStartRec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With a password already set, the reset flow needs the old gesture first;
                // otherwise the control starts recording a new one.
                if (picPass.IsPasswordSet)
                {
                    picPass.ResetPassword();
                    LZGlobals.TrayMessage("Draw old password gesture to check identity");
                }
                else
                {
                    picPass.SetPassword();
                    LZGlobals.TrayMessage("Draw new password gesture to set");
                }
            }
            catch (Exception ex)
            {
                // Any exception from the control is shown in full in a system message box.
                MessageBox.Show(ex.ToString());
            }
        }

        void picPass_IdentityValidatedEventHandler(object sender, IdentityValitatedEventArgs e)
        {
            string message = "";
            if (e.IsValid) {
                message += "Identity Valid.";

                // The hint added after a valid identity depends on which operation asked for the
                // check; any other mode leaves only "Identity Valid.".
                if (e.ValidityMode == Mode.Reset)
                    message += "Draw new password gesture to set";
                else if (e.ValidityMode == Mode.ChangePicture)
                    message += "Choose a new picture.";
            }
            else {
                message += "Identity Invalid! Operation cannot be proceeded!";
            }
            LZGlobals.TrayMessage(message);
        }

        void picPass_PasswordSetEventHandler(object sender, EventArgs e)
        {
            LZGlobals.TrayMessage("Password is set!");
        }

        private void btnCheckRec_Click(object sender, RoutedEventArgs e)
        {
            try {
                // The tray hint appears at once, but the match result arrives later through
                // picPass_PasswordCheckedEventHandler.
                picPass.CheckPassword();
                LZGlobals.TrayMessage("Draw password gesture to check");
            } catch (Exception ex) {
                MessageBox.Show(ex.ToString());
            }
        }

        void picPass_PasswordCheckedEventHandler(object sender, CheckResultEventArgs e)
        {
            if (e.IsMatched)
            {
                LZGlobals.TrayMessage("Matched!");
            }
            else
            {
                LZGlobals.TrayMessage("NotMactched!");
            }
        }

        private void InitIsolFolders()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Creates the folder only on the first run, when the store lacks it.
                if (!store.DirectoryExists(SettingsDir))
                {
                    store.CreateDirectory(SettingsDir);
                }
            }
        }

        private async void btnPic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The hint asks for the old gesture, and the outcome comes back through
                // picPass_IdentityValidatedEventHandler.
                picPass.ChoosePicture();
                LZGlobals.TrayMessage("Draw old password gesture to check identity");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }

        private void sdcard()
        {
        }

        private async void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (picPass.IsPasswordSet == true)
            {
                // Concatenating the bool gives "Password is True" or "Password is False". The line
                // after this block runs whatever the result.
                bool isMatch = await picPass.AuthenticateUser();
                LZGlobals.MessageBoxShow("Password is " + isMatch);
            }

            // Rest of the app.
            LZGlobals.MessageBoxShow("Rest of the app.");
        }
    }
}
