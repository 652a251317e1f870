// Stands in for the Microsoft.Phone assembly of Windows Phone 8: the device's properties, the app's
// lifetime service, page and frame, status bar, photo chooser and licence; the host raises their events.
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.Phone.Info
{
    public static class DeviceExtendedProperties
    {
        // The phone's id is a hash unique to the device; here it is that of this machine's name.
        public static object GetValue(string propertyName)
        {
            return propertyName == "DeviceUniqueId" ? SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)) : null;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; } = new PhoneApplicationService();

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        // Host side: the phone starts, ends, suspends and resumes the app.
        public void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        public void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
        public void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        public void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl { }

    public class PhoneApplicationFrame : ContentControl
    {
        public event EventHandler<NavigationEventArgs> Navigated;

        // Creates the page that the XAML at the source names, from the running app's assembly.
        public bool Navigate(Uri source)
        {
            Assembly app = Application.Current.GetType().Assembly;
            XElement xaml = Application.ReadXaml(app, source.OriginalString.TrimStart('/'));
            Content = Activator.CreateInstance(app.GetType(xaml.Attribute(Application.Xaml + "Class").Value));
            Navigated?.Invoke(this, new NavigationEventArgs(Content));
            return true;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    // The status bar; it prints a notice when it shows one and when that one hides.
    public static class SystemTray
    {
        private static ProgressIndicator progressIndicator;

        public static bool IsVisible { get; set; }

        public static ProgressIndicator ProgressIndicator
        {
            get { return progressIndicator; }
            set
            {
                progressIndicator = value;
                if (value.IsVisible) Console.WriteLine("[tray] " + value.Text);
            }
        }
    }

    public class ProgressIndicator
    {
        private bool isVisible;

        public string Text { get; set; }
        public bool IsIndeterminate { get; set; }
        public double Value { get; set; }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible && !value) Console.WriteLine("[tray hidden]");
                isVisible = value;
            }
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class PhotoResult : EventArgs
    {
        public TaskResult TaskResult { get; set; }
        public Stream ChosenPhoto { get; set; }
    }

    public class PhotoChooserTask
    {
        private static PhotoChooserTask open;

        public event EventHandler<PhotoResult> Completed;

        public void Show()
        {
            open = this;
            Console.WriteLine("[photo chooser] open");
        }

        // Host side: the user picks the file in the open chooser, or cancels with null.
        public static void Choose(string file)
        {
            PhotoChooserTask task = open;
            if (task == null) throw new InvalidOperationException("No photo chooser is open.");
            open = null;
            task.Completed?.Invoke(task, file == null
                ? new PhotoResult { TaskResult = TaskResult.Cancel }
                : new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = File.OpenRead(file) });
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // The store's licence: this app is never bought here, so it is always a trial.
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
