// Stands in for the Google Analytics SDK for Windows Phone: each Send posts one Measurement
// Protocol hit to the collect URL without blocking the caller; a failed post is dropped.
using System;
using System.Net;
using System.Text;

namespace GoogleAnalytics
{
    public static class EasyTracker
    {
        private static readonly Tracker tracker = new Tracker();

        public static Tracker GetTracker()
        {
            return tracker;
        }
    }

    public class Tracker
    {
        private const string CollectUrl = "http://www.google-analytics.com/collect";
        private readonly string clientId = Guid.NewGuid().ToString();
        private string sessionControl;

        public void SetStartSession(bool start)
        {
            if (start) sessionControl = "start";
        }

        public void SetEndSession(bool end)
        {
            if (end) sessionControl = "end";
        }

        public void SendEvent(string category, string action, string label, long value)
        {
            Send("event", "ec", category, "ea", action, "el", label, "ev", value.ToString());
        }

        public void SendView(string screenName)
        {
            Send("screenview", "cd", screenName);
        }

        public void SendException(string description, bool isFatal)
        {
            Send("exception", "exd", description, "exf", isFatal ? "1" : "0");
        }

        // fields holds parameter names and values in turn.
        private void Send(string hitType, params string[] fields)
        {
            // Unlike the real SDK's hits, these carry no tid property id, which the Measurement
            // Protocol requires.
            StringBuilder hit = new StringBuilder("v=1&cid=" + clientId + "&t=" + hitType);
            for (int i = 0; i < fields.Length; i += 2)
            {
                hit.Append("&" + fields[i] + "=" + Uri.EscapeDataString(fields[i + 1] ?? ""));
            }
            if (sessionControl != null)
            {
                hit.Append("&sc=" + sessionControl);
                sessionControl = null;
            }
            try
            {
                WebClient client = new WebClient();
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                client.UploadStringAsync(new Uri(CollectUrl), hit.ToString());
            }
            catch { }
        }
    }
}
