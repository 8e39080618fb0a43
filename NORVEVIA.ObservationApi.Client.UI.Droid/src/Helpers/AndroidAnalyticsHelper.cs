using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    /// <summary>
    /// Sends the presenters' events, screen views and errors to App Center. App Center Analytics
    /// only knows events, so a screen view is sent as an event named after the screen.
    /// </summary>
    public class AndroidAnalyticsHelper : IAnalyticsHelper
    {
        private const string ViewEventPrefix = "View ";

        /// <summary>
        /// Every crash report gets the app's event log as an attachment, so the steps before the
        /// crash can be read with it. The log is read when the report is sent, on the next start.
        /// </summary>
        public static void SetupCrashAttachments()
        {
            Crashes.GetErrorAttachments = report =>
            {
                var context = ObservationApiContextManager.Instance.GetDefaultContext();
                using (var logDbContext = LogDbContext.Create(context.FileSystem, context.LogDatabasePath))
                {
                    var text = string.Join("\n", logDbContext.GetAllLogEntries().Select(entry => entry.ToString()));
                    return new[] { ErrorAttachmentLog.AttachmentWithText(text, "eventlog.txt") };
                }
            };
        }

        public void TrackEvent(string name)
        {
            Analytics.TrackEvent(name);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties)
        {
            Analytics.TrackEvent(name, properties);
        }

        public void TrackError(Exception exception)
        {
            Crashes.TrackError(exception);
        }

        public void TrackError(Exception exception, IDictionary<string, string> properties)
        {
            Crashes.TrackError(exception, properties);
        }

        public void TrackView(string viewName)
        {
            Analytics.TrackEvent(ViewEventPrefix + viewName);
        }
    }
}
