/*
 * Records which promoted apps a user taps and reports them as JSON to a collector over HTTP. Init
 * or OnActivated stores the client name and version, and the click methods need both. A click is
 * either queued in a static list or, when a network is up, sent at once. Queued clicks are written
 * to isolated storage through IOUtil on deactivation, exit or an unhandled exception, and
 * AppSendEvent later reads a stored report back and posts it. Each upload retries on failure and,
 * once retries run out, saves the report again, while each success sends the next stored report.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Windows;
using System.Net.NetworkInformation;

namespace AppAllianceSDK
{
    public class AppAlliance
    {
        /// <summary>
        /// File name prefix passed to IOUtil for every report written and read, so the wildcard in
        /// IOUtil.Read matches only these reports.
        /// </summary>
        private const string PREFIX = "appunion";
        private const string URL = "http://collector.example/apppromote/api/collector";

        #region Private Member Varibles

        private static string StoreClientVersion;
        private static string StoreClient;
        /// <summary>
        /// Clicks waiting to be persisted. All static methods share this list, and it is emptied
        /// after each write to storage or by OnActivated.
        /// </summary>
        private static List<ClickedAppInfo> Clicks;

        #endregion

        #region Public Methods

        /// <summary>
        /// Runs once, before the class is first used. Hooking Exit and UnhandledException saves
        /// pending clicks even when the host never calls OnDeActivated. The empty catch keeps type
        /// initialization from failing when no current application is available.
        /// </summary>
        static AppAlliance()
        {
            AppAlliance.Clicks = new List<ClickedAppInfo>();
            
            try
            {

                Application.Current.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(Current_UnhandledException);
                Application.Current.Exit += new EventHandler(Current_Exit);
            }
            catch { }
        }

        /// <summary>
        /// Takes one stored report, which IOUtil deletes as it reads, and posts it with three
        /// retries. Any further stored reports are sent one at a time from the upload-completed
        /// handler.
        /// </summary>
        private static void Current_Startup()
        {
            try
            {
                string dumpInfo = LoadDumpInfo();

                if (!string.IsNullOrEmpty(dumpInfo))
                {
                    SendDumpInfo(dumpInfo, 3);
                }
            }
            catch { }
        }

        private static void Current_Exit(object sender, EventArgs e)
        {
            WriteDumpInfo();
        }

        private static void Current_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            WriteDumpInfo();
        }

        /// <summary>
        /// Both values must be non-empty before AppClickedEvent or AppClickedAndSend will accept a
        /// click.
        /// </summary>
        public static void Init(string storeClient, string storeClientVersion)
        {
            StoreClient = storeClient;
            StoreClientVersion = storeClientVersion;
        }

        /// <summary>
        /// Drops any clicks still held in memory that were not written out, then stores the client
        /// details again.
        /// </summary>
        public static void OnActivated(string storeClient, string storeClientVersion)
        {
            try
            {
                if (Clicks == null)
                {
                    Clicks = new List<ClickedAppInfo>();
                }
                else
                {
                    Clicks.Clear();
                }

                Init(storeClient, storeClientVersion);
            }
            catch { }
        }

        public static void OnDeActivated()
        {
            try
            {
                WriteDumpInfo();
            }
            catch { }
        }

        /// <summary>
        /// Only queues the click in memory. Nothing is sent until a deactivation or exit writes it
        /// to storage and AppSendEvent uploads it. Returns false if Init has not supplied both
        /// client values.
        /// </summary>
        public static bool AppClickedEvent(string clickedApplicationID, string position = "P1")
        {
            try
            {
                if (string.IsNullOrEmpty(StoreClient) || string.IsNullOrEmpty(StoreClientVersion))
                {
                    return false;
                }

                Clicks.Add(new ClickedAppInfo(clickedApplicationID, position));

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void AppSendEvent()
        {
            AppAlliance.Current_Startup();
        }

        /// <summary>
        /// With a network, the click goes out alone in its own report and is not kept in memory.
        /// Without one, it is queued as in AppClickedEvent. A true result means the click was
        /// accepted, not that it was delivered.
        /// </summary>
        public static bool AppClickedAndSend(string clickedApplicationID, string position = "P1")
        {
            try
            {
                if (string.IsNullOrEmpty(StoreClient) || string.IsNullOrEmpty(StoreClientVersion))
                {
                    return false;
                }

                ClickedAppInfo clickedAppInfo = new ClickedAppInfo(clickedApplicationID, position);

                if (NetworkInterface.GetIsNetworkAvailable())
                {
                    string dumpInfo = DumpOneAppInfo(clickedAppInfo);

                    if (!string.IsNullOrEmpty(dumpInfo))
                    {
                        SendDumpInfo(dumpInfo, 3);
                    }
                }
                else
                {
                    Clicks.Add(clickedAppInfo);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Builds one JSON report holding all queued clicks plus the client, version and device id.
        /// Returns null when the list is empty.
        /// </summary>
        private static string DumpInfo()
        {
            try
            {
                if (Clicks.Count < 1)
                {
                    return null;
                }

                StringBuilder builder = new StringBuilder();

                builder.Append("{\"client\":\"");
                builder.Append(AppAlliance.StoreClient);

                builder.Append("\",\"version\":\"");
                builder.Append(AppAlliance.StoreClientVersion);

                builder.Append("\",\"device\":\"");
                builder.Append(SystemInfo.DeviceUniqueId);

                builder.Append("\",");
                builder.Append("\"click\":[");
                for (int i = 0; i < AppAlliance.Clicks.Count; i++)
                {
                    builder.Append(AppAlliance.Clicks[i].ToString());
                    builder.Append(",");
                }
                builder.Append("]}");

                //Remove last ','
                string result = builder.ToString();
                // Every click is followed by a comma, so the text ends in ",]}". Removing the
                // character three from the end drops that comma: with two clicks, ...{a},{b},]}
                // becomes ...{a},{b}]}.
                return result.Remove(result.Length - 3, 1);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Same layout as DumpInfo, but with a single click, so there is no trailing comma to
        /// strip.
        /// </summary>
        private static string DumpOneAppInfo(ClickedAppInfo info)
        {
            try
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("{\"client\":\"");
                builder.Append(AppAlliance.StoreClient);

                builder.Append("\",\"version\":\"");
                builder.Append(AppAlliance.StoreClientVersion);

                builder.Append("\",\"device\":\"");
                builder.Append(SystemInfo.DeviceUniqueId);

                builder.Append("\",");
                builder.Append("\"click\":[");
                builder.Append(info.ToString());
                builder.Append("]}");

                return builder.ToString();
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Clear runs only after the write returns, so if IOUtil.Write throws, the clicks stay in
        /// memory for a later attempt.
        /// </summary>
        private static void WriteDumpInfo()
        {
            try
            {
                if (Clicks.Count > 0)
                {
                    string dumpInfo = DumpInfo();
                    IOUtil.Write(PREFIX, dumpInfo);
                    Clicks.Clear();
                }
            }
            catch { }
        }

        private static string LoadDumpInfo()
        {
            try
            {
                return IOUtil.Read(PREFIX);
            }
            catch { }

            return null;
        }

        /// <summary>
        /// The user state carries the report and the remaining retry count into
        /// client_UploadStringCompleted. tryTime counts retries after the first attempt: starting
        /// at 3, a report gets up to four attempts (3, 2, 1, 0) before the check fails and the
        /// report is saved back to storage for a later AppSendEvent.
        /// </summary>
        private static void SendDumpInfo(string info, int tryTime)
        {
            try
            {
                WebClient wclient = new WebClient();
                wclient.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
                wclient.UploadStringCompleted += new UploadStringCompletedEventHandler(client_UploadStringCompleted);
                wclient.UploadStringAsync(new Uri(URL), "POST", info, new Object[] { info, tryTime });
            }
            catch
            {
                if (tryTime-- > 0)
                {
                    SendDumpInfo(info, tryTime);
                }
                else
                {
                    IOUtil.Write(PREFIX, info);
                }
            }
        }

        /// <summary>
        /// A 400 response drops the report with no retry and no save. Any other error follows the
        /// same retry-then-save rule as SendDumpInfo. On success, if a network is present, the next
        /// stored report is loaded and sent, so one AppSendEvent call drains storage one file per
        /// completed upload.
        /// </summary>
        private static void client_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null)
                {
                    if (((e.Error as WebException) != null) && ((e.Error as WebException).Response != null))
                    {
                        HttpWebResponse response = ((e.Error as WebException).Response as HttpWebResponse);

                        if ((response != null) && (response.StatusCode == HttpStatusCode.BadRequest))
                        {
                            return;
                        }
                    }

                    object[] userState = e.UserState as Object[];
                    int tryTime = (int)userState[1];
                    if (tryTime-- > 0)
                    {
                        SendDumpInfo(userState[0] as string, tryTime);
                    }
                    else
                    {
                        IOUtil.Write(PREFIX, userState[0] as string);
                    }
                }
                else if (NetworkInterface.GetIsNetworkAvailable())
                {
                    string dumpInfo = LoadDumpInfo();

                    if (!string.IsNullOrEmpty(dumpInfo))
                    {
                        SendDumpInfo(dumpInfo, 3);
                    }
                }
            }
            catch { }
        }

        #endregion
    }

    /// <summary>
    /// One tapped app, stamped with the local time of construction in round-trip "O" format.
    /// </summary>
    internal class ClickedAppInfo
    {
        private ClickedAppInfo()
        {
        }

        public ClickedAppInfo(string id, string position)
        {
            try
            {
                this.ID = id;
                this.TimeStamp = DateTime.Now.ToString("O");
                this.Position = position;
            }
            catch { }
        }

        public string ID { get; private set; }
        public string TimeStamp { get; private set; }
        public string Position { get; private set; }

        /// <summary>
        /// Emits the JSON object that DumpInfo and DumpOneAppInfo place inside the click array. The
        /// values are inserted between the quotes exactly as they are.
        /// </summary>
        public override string ToString()
        {
            try
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("{\"appId\":\"");
                builder.Append(this.ID);

                builder.Append("\",\"time\":\"");
                builder.Append(this.TimeStamp);

                builder.Append("\",\"position\":\"");
                builder.Append(this.Position);

                builder.Append("\"}");

                return builder.ToString();
            }
            catch { }

            return null;
        }
    }
}
