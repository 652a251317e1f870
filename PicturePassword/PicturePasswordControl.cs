/*
 * Shows a picture from isolated storage and turns each press, move and release on it into a
 * gesture string: the squares crossed, joined by spaces. What the gesture does depends on the mode
 * that a public method set beforehand. SetPassword sets its mode with no check, while the other
 * entry points first require a stored password and throw without one. Every gesture clears the
 * mode, so each call covers one gesture only. Results come back through the events or the task
 * from AuthenticateUser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Tasks;

namespace PicturePassword
{
    /// <summary>What the next gesture drawn on the control is for.</summary>
    public enum Mode { None, SetPassword, CheckPassword, Reset, ChangePicture, Authenticate }

    public class IdentityValitatedEventArgs : EventArgs
    {
        public bool IsValid { get; set; }
        public Mode ValidityMode { get; set; }
    }

    public class CheckResultEventArgs : EventArgs
    {
        public bool IsMatched { get; set; }
    }

    /// <summary>
    /// Shows the stored picture and takes one finger stroke on it as a gesture: the 80-pixel squares
    /// it passes through, in order. The password gesture and the picture are kept in isolated storage.
    /// </summary>
    public class PicturePasswordControl : UserControl
    {
        private const string PasswordFile = "root/settings/password";
        private const string PictureFile = "root/settings/picture";
        private const int SquareSize = 80;

        private readonly Image picture = new Image();
        private Mode mode;
        /// <summary>
        /// Null except between a press and its release, so moves with no press behind them add
        /// nothing.
        /// </summary>
        private List<string> stroke;
        private TaskCompletionSource<bool> authentication;

        public event EventHandler MessageReceivedEventHandler;
        public event EventHandler<IdentityValitatedEventArgs> IdentityValidatedEventHandler;
        public event EventHandler PasswordSetEventHandler;
        public event EventHandler<CheckResultEventArgs> PasswordCheckedEventHandler;

        public PicturePasswordControl()
        {
            Content = picture;
            ShowPicture();
            // Handlers run in the order added: the press first starts a new list, then records its
            // own square; the release records its square before the list becomes the gesture.
            // Example: press at 10,10, moves to 90,10 and 100,20, release at 170,30 give squares
            // 0,0 1,0 1,0 2,0, stored as "0,0 1,0 2,0".
            MouseLeftButtonDown += (sender, e) => stroke = new List<string>();
            MouseLeftButtonDown += OnStrokeMoved;
            MouseMove += OnStrokeMoved;
            MouseLeftButtonUp += OnStrokeMoved;
            MouseLeftButtonUp += (sender, e) => OnGesture(string.Join(" ", stroke));
        }

        /// <summary>
        /// Set only just before MessageReceivedEventHandler is raised, whether a photo was chosen
        /// or the chooser was cancelled.
        /// </summary>
        public string StatusMessage { get; private set; }

        public bool IsPasswordSet
        {
            get
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    return store.FileExists(PasswordFile);
            }
        }

        /// <summary>
        /// Needs no stored password and does not check the old one, so the next gesture overwrites
        /// any saved password.
        /// </summary>
        public void SetPassword()
        {
            mode = Mode.SetPassword;
        }

        public void CheckPassword()
        {
            Expect(Mode.CheckPassword);
        }

        public void ResetPassword()
        {
            Expect(Mode.Reset);
        }

        public void ChoosePicture()
        {
            Expect(Mode.ChangePicture);
        }

        /// <summary>
        /// The task completes with the match result of the next gesture, provided no other call
        /// changes the mode first.
        /// </summary>
        public Task<bool> AuthenticateUser()
        {
            Expect(Mode.Authenticate);
            authentication = new TaskCompletionSource<bool>();
            return authentication.Task;
        }

        private void Expect(Mode next)
        {
            if (!IsPasswordSet)
                throw new InvalidOperationException("No password is set.");
            mode = next;
        }

        private void OnStrokeMoved(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            string square = (int)(point.X / SquareSize) + "," + (int)(point.Y / SquareSize);
            // Only a repeat of the last square is dropped; returning to a square later counts
            // again, as in 0,0 1,0 0,0.
            if (stroke != null && (stroke.Count == 0 || stroke[stroke.Count - 1] != square))
                stroke.Add(square);
        }

        private void OnGesture(string gesture)
        {
            // The mode and stroke are cleared before acting, so each call covers one gesture, and
            // the Reset branch can set SetPassword for the next one.
            Mode drawnFor = mode;
            mode = Mode.None;
            stroke = null;
            switch (drawnFor)
            {
                case Mode.SetPassword:
                    // CreateFile replaces any earlier password file.
                    using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                    using (StreamWriter writer = new StreamWriter(store.CreateFile(PasswordFile)))
                        writer.Write(gesture);
                    PasswordSetEventHandler?.Invoke(this, EventArgs.Empty);
                    break;
                case Mode.CheckPassword:
                    PasswordCheckedEventHandler?.Invoke(this, new CheckResultEventArgs { IsMatched = Matches(gesture) });
                    break;
                case Mode.Authenticate:
                    authentication.SetResult(Matches(gesture));
                    break;
                case Mode.Reset:
                case Mode.ChangePicture:
                    bool valid = Matches(gesture);
                    // The mode is set before the event is raised, so a handler sees the control
                    // already waiting for the new password.
                    if (valid && drawnFor == Mode.Reset)
                        mode = Mode.SetPassword;
                    IdentityValidatedEventHandler?.Invoke(this, new IdentityValitatedEventArgs { IsValid = valid, ValidityMode = drawnFor });
                    if (valid && drawnFor == Mode.ChangePicture)
                    {
                        PhotoChooserTask chooser = new PhotoChooserTask();
                        chooser.Completed += OnPhotoChosen;
                        chooser.Show();
                    }
                    break;
            }
        }

        /// <summary>
        /// Only modes set through Expect reach here, so the password file existed when they were
        /// set; the comparison is exact, square by square and in order.
        /// </summary>
        private bool Matches(string gesture)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile(PasswordFile, FileMode.Open)))
                return reader.ReadToEnd() == gesture;
        }

        /// <summary>
        /// The chosen photo replaces the picture file and is shown at once; the status message is
        /// set in both outcomes before the event.
        /// </summary>
        private void OnPhotoChosen(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (Stream file = store.CreateFile(PictureFile))
                using (e.ChosenPhoto)
                    e.ChosenPhoto.CopyTo(file);
                ShowPicture();
                StatusMessage = "Picture changed.";
            }
            else
            {
                StatusMessage = "Picture not changed.";
            }
            MessageReceivedEventHandler?.Invoke(this, EventArgs.Empty);
        }

        private void ShowPicture()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // With no stored picture the image keeps whatever it showed, which is nothing at
                // construction.
                if (!store.FileExists(PictureFile))
                    return;
                BitmapImage image = new BitmapImage();
                using (Stream file = store.OpenFile(PictureFile, FileMode.Open))
                    image.SetSource(file);
                picture.Source = image;
            }
        }
    }
}
