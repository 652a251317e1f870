using System;
using System.Windows;
using AppAllianceSDK;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using ObbeZa;
using TorroRa;

namespace PicturePassword
{
    /// <summary>
    /// The class the phone creates: it starts the analytics and the promoted-app reports, ties them
    /// to the app's lifetime, and shows the main page.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            string version = typeof(App).Assembly.GetName().Version.ToString();
            Tracker.InitializeTracker();
            AppAlliance.Init(LZGlobals.AppName, version);
            PhoneApplicationService.Current.Launching += (sender, e) => AppAlliance.AppSendEvent();
            PhoneApplicationService.Current.Activated += (sender, e) => AppAlliance.OnActivated(LZGlobals.AppName, version);
            PhoneApplicationService.Current.Deactivated += (sender, e) => AppAlliance.OnDeActivated();
            UnhandledException += (sender, e) => Tracker.SendException(e.ExceptionObject);

            PhoneApplicationFrame frame = new PhoneApplicationFrame();
            frame.Navigated += (sender, e) => Tracker.PageNavigated(e.Content.GetType().Name, new LicenseInformation().IsTrial());
            RootVisual = frame;
            frame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }
    }
}
