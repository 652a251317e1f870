// Stands in for the phone that runs the app: it loads the app's assembly, starts its Application,
// shows the first page, then reads the user's actions from standard input, one a line:
//   tap NAME | draw NAME X,Y X,Y ... | photo [FILE] | deactivate | activate
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace Microsoft.Phone
{
    public static class Host
    {
        public static void Main(string[] args)
        {
            Assembly app = Assembly.LoadFrom(args[0]);
            Application application = (Application)Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            FrameworkElement page = (FrameworkElement)((PhoneApplicationFrame)application.RootVisual).Content;
            PhoneApplicationService service = PhoneApplicationService.Current;
            service.RaiseLaunching();
            page.RaiseLoaded();

            // Closing is raised only when standard input ends; the phone raises it when the user
            // leaves the app, and neither raises it after a crash.
            if (ReadCommands(application, page, service))
            {
                service.RaiseClosing();
                application.RaiseExit();
            }
            Thread.Sleep(1000); // the app's last posts leave before the process ends
        }

        // False when a command's exception crashed the app.
        private static bool ReadCommands(Application application, FrameworkElement page, PhoneApplicationService service)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    // Commands take the same lock that DispatcherTimer ticks take, so the two
                    // never interleave, as on the phone's single UI thread.
                    lock (DispatcherTimer.UiThread)
                        Run(words, page, service);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    application.RaiseUnhandledException(ex);
                    return false;
                }
            }
            return true;
        }

        private static void Run(string[] words, FrameworkElement page, PhoneApplicationService service)
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "tap":
                    ((Button)page.FindName(words[1])).RaiseClick();
                    break;
                case "draw":
                    ((UIElement)page.FindName(words[1])).RaiseStroke(words.Skip(2).Select(ParsePoint).ToArray());
                    break;
                case "photo":
                    PhotoChooserTask.Choose(words.ElementAtOrDefault(1));
                    break;
                case "deactivate":
                    service.RaiseDeactivated();
                    break;
                case "activate":
                    service.RaiseActivated();
                    break;
                default:
                    throw new ArgumentException("Unknown command: " + words[0]);
            }
        }

        private static Point ParsePoint(string text)
        {
            string[] xy = text.Split(',');
            return new Point(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
        }
    }
}
