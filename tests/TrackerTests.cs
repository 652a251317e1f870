/*
 * Checks the hits the tracker sends through the collector. These are its initialization event,
 * page views named trial or paid, session start and end tied to the app's lifecycle events, and
 * exceptions sent as fatal.
 */
using System;
using Microsoft.Phone.Shell;
using ObbeZa;
using Xunit;

namespace Tests
{
    public class TrackerTests : PhoneTest
    {
        [Fact]
        public void InitializeSendsItsEventAndTiesSessionsToTheAppsLifetime()
        {
            Tracker.InitializeTracker();
            string hit = Next("t=event&ec=Initalization&ea=TrackerInitialised&el=ObbeZa&ev=1");
            // Each hit is printed as a POST to the Google Analytics collect endpoint, with
            // protocol version 1 and a client id.
            Assert.StartsWith("POST http://www.google-analytics.com/collect v=1&cid=", hit);

            PhoneApplicationService service = PhoneApplicationService.Current;
            (Action raise, string control)[] rounds =
            {
                (service.RaiseLaunching, "sc=start"), (service.RaiseDeactivated, "sc=end"),
                (service.RaiseActivated, "sc=start"), (service.RaiseClosing, "sc=end"),
            };
            // Each lifecycle event marks only the next page view with a session start or end. The
            // page view after it carries no session control.
            for (int i = 0; i < rounds.Length; i++)
            {
                rounds[i].raise();
                Tracker.PageNavigated("First" + i, true);
                Tracker.PageNavigated("Second" + i, true);
                Assert.EndsWith("(Trial)First" + i + "&" + rounds[i].control, Next("(Trial)First" + i));
                Assert.DoesNotContain("sc=", Next("(Trial)Second" + i));
            }
        }

        [Fact]
        public void PageViewNamesTrialOrPaid()
        {
            Tracker.PageNavigated("Main", true);
            Next("t=screenview&cd=(Trial)Main");
            Tracker.PageNavigated("Main", false);
            Next("t=screenview&cd=(Paid)Main");
        }

        [Fact]
        public void ExceptionIsSentWholeAsFatal()
        {
            try
            {
                throw new InvalidOperationException("boom");
            }
            catch (Exception ex)
            {
                Tracker.SendException(ex);
                // The description holds the whole trimmed ToString, stack trace included, and
                // exf=1 marks the exception as fatal.
                Next("t=exception&exd=" + ex.ToString().Trim() + "&exf=1");
            }
        }
    }
}
