/*
 * Reports app usage to Google Analytics through EasyTracker. InitializeTracker sends one event and
 * hooks phone lifecycle events: launching and activation start a session, while closing and
 * deactivation end one. Page views carry a "(Trial)" or "(Paid)" prefix, and exceptions are sent
 * as their full text.
 */
using System;
using System.Collections.Generic;
using GoogleAnalytics;
using Microsoft.Phone.Shell;

namespace ObbeZa
{
    public class Tracker
    {
        /// <summary>
        /// Holds exceptions caught during initialization instead of rethrowing them.
        /// </summary>
        public static List<object> ExList = new List<object>();

        public static void InitializeTracker()
        {
            try
            {
                EasyTracker.GetTracker().SendEvent("Initalization", "TrackerInitialised", "ObbeZa", 1);
                // Calling InitializeTracker twice subscribes each handler twice.
                PhoneApplicationService.Current.Closing += Current_Closing;
                PhoneApplicationService.Current.Launching += Current_Launching;

                PhoneApplicationService.Current.Activated += Current_Activated;
                PhoneApplicationService.Current.Deactivated += Current_Deactivated;
            }
            catch (Exception ex)
            {
                // A failure partway leaves the earlier handlers subscribed.
                ExList.Add(ex);
            }
        }

        private static void Current_Deactivated(object sender, DeactivatedEventArgs e)
        {
            EasyTracker.GetTracker().SetEndSession(true);
        }

        private static void Current_Activated(object sender, ActivatedEventArgs e)
        {
            EasyTracker.GetTracker().SetStartSession(true);
        }

        public static void PageNavigated (string pageName, bool isTrial)
        {
            string appMode = "";
            if (isTrial)
            {
                appMode = "Trial";
            }
            else
            {
                appMode = "Paid";
            }
            // Example: pageName "Settings" with isTrial true is sent as "(Trial)Settings".
            EasyTracker.GetTracker().SendView("(" + appMode + ")" + pageName); 
        }

        public static void SendException (Exception ex)
        {
            // ToString includes type, message and stack trace; a null ex throws here.
            EasyTracker.GetTracker().SendException(ex.ToString(), true);
        }

        private static void Current_Launching(object sender, LaunchingEventArgs e)
        {
            EasyTracker.GetTracker().SetStartSession(true);
        }

        private static void Current_Closing(object sender, ClosingEventArgs e)
        {
            EasyTracker.GetTracker().SetEndSession(true);
        }
    }
}
