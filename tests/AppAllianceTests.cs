/*
 * Drives the AppAlliance reporting through its static calls and checks what is stored and posted.
 * Taps taken by AppClickedEvent are written as one report when the app deactivates, exits or
 * crashes. AppSendEvent posts each stored report to the collector path, and AppClickedAndSend
 * posts at once. Stored() gives the stored reports as JSON text, and Next gives a posted request
 * as one line of method, URL and body. A report holds a client, a version, a Base64 device id and
 * a click array of appId, position and time.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using AppAllianceSDK;
using Xunit;

namespace Tests
{
    public class AppAllianceTests : PhoneTest
    {
        private static JsonElement OnlyReport()
        {
            return JsonDocument.Parse(Assert.Single(Stored())).RootElement;
        }

        [Fact]
        public void TapIsRefusedUntilClientAndVersionAreSet()
        {
            // With no client or version the tap is refused and deactivating stores nothing; Init
            // supplies both, after which taps count.
            AppAlliance.OnActivated(null, null);
            Assert.False(AppAlliance.AppClickedEvent("early"));
            AppAlliance.OnDeActivated();
            Assert.Empty(Stored());

            AppAlliance.Init("Store", "1.0");
            Assert.True(AppAlliance.AppClickedEvent("app1"));
            AppAlliance.OnDeActivated();
            Assert.Contains("\"appId\":\"app1\"", Assert.Single(Stored()));
        }

        [Fact]
        public void TapsAreStoredWhenTheAppDeactivatesExitsOrCrashes()
        {
            Action[] triggers =
            {
                AppAlliance.OnDeActivated,
                FirstApplication.RaiseExit,
                () => FirstApplication.RaiseUnhandledException(new Exception("crash")),
            };
            foreach (Action trigger in triggers)
            {
                ClearStore();
                AppAlliance.OnActivated("Store", "1.0");
                AppAlliance.AppClickedEvent("app1");
                AppAlliance.AppClickedEvent("app2", "P2");
                trigger();
                // A later exit must not write a second report, since OnlyReport asserts there is
                // exactly one.
                FirstApplication.RaiseExit(); // the app exits later, with no new tap to store

                JsonElement report = OnlyReport();
                Assert.Equal("Store", report.GetProperty("client").GetString());
                Assert.Equal("1.0", report.GetProperty("version").GetString());
                Assert.NotEmpty(Convert.FromBase64String(report.GetProperty("device").GetString()));
                JsonElement[] clicks = report.GetProperty("click").EnumerateArray().ToArray();
                // A tap given without a position is reported as P1.
                Assert.Equal(new[] { "app1:P1", "app2:P2" }, clicks.Select(c => c.GetProperty("appId").GetString() + ":" + c.GetProperty("position").GetString()));
                Assert.True(clicks[1].GetProperty("time").GetDateTime() <= DateTime.Now);
            }
        }

        [Fact]
        public void SendEventSendsEachStoredReportUntilNoneIsLeft()
        {
            foreach (string id in new[] { "first", "second" })
            {
                AppAlliance.OnActivated("Store", "1.0");
                AppAlliance.AppClickedEvent(id);
                AppAlliance.OnDeActivated(); // both within one second
            }
            // Two deactivations within one second must still leave two reports, so one may not
            // overwrite the other.
            Assert.Equal(2, Stored().Length);

            AppAlliance.AppSendEvent();

            // The posting order is not fixed, so each report is looked for among both lines.
            string[] sent = { Next("/apppromote/api/collector"), Next("/apppromote/api/collector") };
            Assert.Single(sent, line => line.StartsWith("POST http://collector.example/apppromote/api/collector {") && line.Contains("first"));
            Assert.Single(sent, line => line.Contains("second"));
            Assert.Empty(Stored());
        }

        [Fact]
        public void ClickedAndSendPostsTheTapAtOnce()
        {
            AppAlliance.OnActivated("Store", "1.0");
            Assert.True(AppAlliance.AppClickedAndSend("app9", "P4"));

            string line = Next("/apppromote/api/collector");
            Assert.Contains("\"click\":[{\"appId\":\"app9\"", line);
            Assert.Contains("\"position\":\"P4\"", line);
            AppAlliance.OnDeActivated();
            Assert.Empty(Stored());
        }

        [Fact]
        public void ReportThatCannotBeSentIsTriedFourTimesThenStoredAgain()
        {
            AppAlliance.OnActivated("Store", "1.0");
            AppAlliance.AppClickedEvent("app1");
            AppAlliance.OnDeActivated();
            string report = Assert.Single(Stored());
            // The listener accepts each connection and closes it unanswered; with UseProxy set to
            // its port, every post is expected to fail.
            TcpListener deadEnd = new TcpListener(IPAddress.Loopback, 0);
            deadEnd.Start();
            UseProxy(((IPEndPoint)deadEnd.LocalEndpoint).Port);

            AppAlliance.AppSendEvent();
            // Exactly four attempts are accepted here; the Pending check below confirms that no
            // fifth follows.
            for (int i = 0; i < 4; i++)
            {
                deadEnd.AcceptTcpClient().Close();
            }

            // The failed report comes back to storage unchanged, apart from surrounding
            // whitespace.
            WaitFor(() => Stored().Select(stored => stored.Trim()).SequenceEqual(new[] { report.Trim() }));
            Assert.False(deadEnd.Pending());
            deadEnd.Stop();
        }

        [Fact]
        public void ReportTheCollectorRejectsIsDropped()
        {
            AppAlliance.OnActivated("Store", "1.0");
            // The Contains check below shows the quote reaches the body as it stands; the test
            // expects the collector to reject that report, which is then not stored again.
            AppAlliance.AppClickedEvent("bad\"id");
            AppAlliance.OnDeActivated();

            AppAlliance.AppSendEvent();

            Assert.Contains("bad\"id", Next("/apppromote/api/collector"));
            // Nothing signals the drop, so the test waits before checking the store.
            Thread.Sleep(500);
            Assert.Empty(Stored());
        }

        [Fact]
        public void ActivatedDropsTheTapsHeldInMemory()
        {
            AppAlliance.Init("Store", "1.0");
            AppAlliance.AppClickedEvent("old");
            // OnActivated replaces client and version and discards the tap taken before it, so the
            // report holds only "new" under the second pair.
            AppAlliance.OnActivated("Store2", "2.0");
            AppAlliance.AppClickedEvent("new");
            AppAlliance.OnDeActivated();

            JsonElement report = OnlyReport();
            Assert.Equal("Store2", report.GetProperty("client").GetString());
            Assert.Equal("2.0", report.GetProperty("version").GetString());
            Assert.Equal("new", Assert.Single(report.GetProperty("click").EnumerateArray()).GetProperty("appId").GetString());
        }
    }
}
