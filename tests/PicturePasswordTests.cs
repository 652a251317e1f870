/*
 * Drives the Picture Password app through fake phone hosts. Each test builds the App and its
 * MainPage, raises launching, loading, taps and strokes, and compares what the fakes printed with
 * the expected lines. Output is captured per test, and Shown drains it so each assertion sees only
 * what came after the previous one. The password and picture survive between Start calls within a
 * test, because the base class empties the store only before each test.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using AppAllianceSDK;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PicturePassword;
using TorroRa;
using Xunit;

namespace Tests
{
    public class PicturePasswordTests : PhoneTest
    {
        private static readonly Point[] Gesture = { new Point(10, 10), new Point(100, 10), new Point(170, 90) };
        private static readonly Point[] OtherGesture = { new Point(5, 5), new Point(5, 95) };
        private readonly StringWriter screen = new StringWriter();
        private App app;
        private MainPage page;

        public PicturePasswordTests()
        {
            // Every line the fakes print for prompts, tray notices, message boxes and the photo
            // chooser lands in this writer. xUnit makes a new one with each test instance.
            Console.SetOut(screen);
        }

        // As the host starts the app: its App, Launching, then the page's Loaded; as on the host, an
        // awaited stroke goes on within the stroke's call.
        private void Start()
        {
            // With no context, a continuation waiting for a stroke resumes inline, so an assertion
            // right after Draw already sees the app's reply.
            SynchronizationContext.SetSynchronizationContext(null);
            app = new App();
            page = (MainPage)((PhoneApplicationFrame)app.RootVisual).Content;
            PhoneApplicationService.Current.RaiseLaunching();
            page.RaiseLoaded();
        }

        private void Tap(string name)
        {
            ((Button)page.FindName(name)).RaiseClick();
        }

        private void Draw(params Point[] stroke)
        {
            page.picPass.RaiseStroke(stroke);
        }

        /// <summary>What the phone showed since the last call.</summary>
        private string Shown()
        {
            string shown = screen.ToString();
            // Clearing the builder makes the next call return only newer output. Removing carriage
            // returns lets the expected strings use bare newlines.
            screen.GetStringBuilder().Clear();
            return shown.Replace("\r", "");
        }

        private void SetFirstPassword()
        {
            Start();
            Tap("btnStartRec");
            Draw(Gesture);
            // Discards the setup output so the caller's first assertion starts clean.
            Shown();
        }

        [Fact]
        public void FirstPasswordIsSetAndKeptAfterRestart()
        {
            Start();
            Tap("btnStartRec");
            Assert.Equal("[prompt] Picture Password: Rest of the app.\n[tray] Draw new password gesture to set\n", Shown());
            Draw(Gesture);
            Assert.Equal("[tray] Password is set!\n", Shown());

            // A second Start on the same store finds the saved password, so nothing is shown until
            // a stroke arrives, and that stroke is checked first.
            Start();
            Assert.Equal("", Shown());
            Draw(Gesture);
            Assert.Equal("[prompt] Picture Password: Password is True\n[prompt] Picture Password: Rest of the app.\n", Shown());
        }

        [Fact]
        public void StartWithPasswordWaitsForTheStroke()
        {
            SetFirstPassword();
            Start();
            Draw(OtherGesture);
            Assert.Equal("[prompt] Picture Password: Password is False\n[prompt] Picture Password: Rest of the app.\n", Shown());
        }

        [Fact]
        public void CheckMatchesTheSquaresTheStrokePassesThrough()
        {
            Start();
            Tap("btnCheckRec");
            Assert.Contains("[message box] System.InvalidOperationException: No password is set.", Shown());

            SetFirstPassword();
            // With a password set and no button tapped, a stroke produces no output.
            Draw(Gesture); // nothing waits for it
            Assert.Equal("", Shown());
            // The second stroke shares none of Gesture's points, yet it is expected to match.
            Point[][] matching = { Gesture, new[] { new Point(70, 70), new Point(81, 5), new Point(120, 40), new Point(200, 81) } };
            foreach (Point[] stroke in matching)
            {
                Tap("btnCheckRec");
                Draw(stroke);
                Assert.Equal("[tray] Draw password gesture to check\n[tray] Matched!\n", Shown());
            }
            // A single point and Gesture's first two points both fail, so a partial path does not
            // match.
            Point[][] others = { OtherGesture, new[] { new Point(10, 10) }, new[] { new Point(10, 10), new Point(100, 10) } };
            foreach (Point[] stroke in others)
            {
                Tap("btnCheckRec");
                Draw(stroke);
                // The check prompt comes before the verdict, so only the end of the output is
                // compared.
                Assert.EndsWith("[tray] NotMactched!\n", Shown());
            }
        }

        [Fact]
        public void ResetNeedsTheOldStrokeThenSetsTheNext()
        {
            SetFirstPassword();
            Tap("btnStartRec");
            Draw(OtherGesture);
            Assert.Equal("[tray] Draw old password gesture to check identity\n[tray] Identity Invalid! Operation cannot be proceeded!\n", Shown());

            Tap("btnStartRec");
            Draw(Gesture);
            // Once the old stroke is accepted, the very next stroke becomes the new password
            // without another tap.
            Draw(OtherGesture);
            Assert.Equal("[tray] Draw old password gesture to check identity\n[tray] Identity Valid.Draw new password gesture to set\n[tray] Password is set!\n", Shown());

            Tap("btnCheckRec");
            // The old Gesture no longer matches, so the password was replaced.
            Draw(Gesture);
            Assert.EndsWith("[tray] NotMactched!\n", Shown());
        }

        [Fact]
        public void PictureIsChangedAfterTheRightStroke()
        {
            SetFirstPassword();
            Func<object> picture = () => ((Image)page.picPass.Content).Source;
            Assert.Null(picture());
            string photo = Path.GetTempFileName();

            Tap("btnPic");
            Draw(Gesture);
            Assert.Equal("[tray] Draw old password gesture to check identity\n[tray] Identity Valid.Choose a new picture.\n[photo chooser] open\n", Shown());
            // The chooser returns the empty temp file, and the page then shows it as a
            // BitmapImage.
            PhotoChooserTask.Choose(photo);
            Assert.Equal("[prompt] PicPass Message: Picture changed.\n", Shown());
            object chosen = Assert.IsType<System.Windows.Media.Imaging.BitmapImage>(picture());

            Tap("btnPic");
            Draw(Gesture);
            // Choosing null leaves the same picture object in place, and a restart still shows a
            // picture.
            PhotoChooserTask.Choose(null);
            Assert.EndsWith("[prompt] PicPass Message: Picture not changed.\n", Shown());
            Assert.Same(chosen, picture());
            Start();
            Assert.NotNull(picture());
            File.Delete(photo);
        }

        [Fact]
        public void TrayNoticeHidesThreeSecondsAfterTheLast()
        {
            bool firstVisibility = LZGlobals.defaultIsVisiable;
            LZGlobals.TrayMessage("one");
            // The second notice comes 1.5 s after the first. Two seconds later both are printed
            // and the tray is not yet hidden. Two seconds after that it is hidden, and visibility
            // is back to what it was before the test.
            Thread.Sleep(1500);
            LZGlobals.TrayMessage("two");
            Assert.True(SystemTray.IsVisible);
            Thread.Sleep(2000);
            Assert.EndsWith("[tray] one\n[tray] two\n", Shown()); // after a hide an earlier test may leave
            Thread.Sleep(2000);
            Assert.Equal("[tray hidden]\n", Shown());
            Assert.Equal(firstVisibility, SystemTray.IsVisible);

            // The message box helper is expected to throw and to print nothing.
            Assert.Throws<Exception>(() => LZGlobals.MessageBoxShow("text", "caption", MessageBoxButton.OKCancel));
            Assert.Equal("", Shown());
        }

        [Fact]
        public void HelpersFollowTheirRules()
        {
            Assert.Equal("a_b_c.txt", LZGlobals.CleanInput("a b/c.txt"));
            Assert.Equal("", LZGlobals.CleanInput(null));
            Assert.Equal("a_b_c", LZGlobals.ValidateFileName("  dir/a:b|c "));
            Assert.Equal("Unknown", LZGlobals.GetVisibleSizeString(-1));
            Assert.Equal("512 Bytes", LZGlobals.GetVisibleSizeString(512));
            // 1536 is 1.5 × 1024, shown with two decimals. 3145728 is 3 × 1024², and 2147483648 is
            // 2 × 1024³, which is past int.MaxValue.
            Assert.Equal("1.50 KB", LZGlobals.GetVisibleSizeString(1536));
            Assert.Equal("3.00 MB", LZGlobals.GetVisibleSizeString(3145728));
            Assert.Equal("2.00 GB", LZGlobals.GetVisibleSizeString(2147483648));
            Assert.Equal("NULL", LZGlobals.DisplayObjectInfo(null));
            // A value tuple exposes Item1 and Item2 as public fields and has no properties.
            // CheckResultEventArgs below has only a property.
            Assert.Equal("Type: ValueTuple`2\r\n\r\nFields:\r\n Int32 Item1 = 1\r\n System.String Item2 = a\r\n\r\nProperties:\r\n None",
                LZGlobals.DisplayObjectInfo((1, "a")));
            Assert.Equal("Type: CheckResultEventArgs\r\n\r\nFields:\r\n None\r\n\r\nProperties:\r\n Boolean IsMatched = True",
                LZGlobals.DisplayObjectInfo(new CheckResultEventArgs { IsMatched = true }));
        }

        [Fact]
        public void AppStartDrivesTheLibraries()
        {
            Start();
            // Start alone sends a screen view of the main page, named as a trial page.
            Next("t=screenview&cd=(Trial)MainPage");
            AppAlliance.AppClickedEvent("promo");
            // Deactivation writes exactly one report to the store, naming the client and its
            // version.
            PhoneApplicationService.Current.RaiseDeactivated();
            Assert.Contains("{\"client\":\"Picture Password\",\"version\":\"1.0.0.0\"", Assert.Single(Stored()));

            // The next launch posts the stored report to the promotion collector and then deletes
            // it. WaitFor retries because the deletion may still be under way.
            PhoneApplicationService.Current.RaiseLaunching();
            Assert.Contains("\"appId\":\"promo\"", Next("/apppromote/api/collector"));
            WaitFor(() => Stored().Length == 0);

            // An unhandled exception reaches the tracker as a fatal exception hit.
            app.RaiseUnhandledException(new InvalidOperationException("crash"));
            Next("t=exception&exd=System.InvalidOperationException: crash&exf=1");
        }
    }
}
