/*
 * Shows the current day's log entries in a view, reading them from a log database whenever the
 * screen is created, cleared or filtered. OnCreate flushes buffered log writes before the first
 * read, so recent messages can appear. A per-instance flag decides whether DEBUG entries are
 * included and which toggle title is shown.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
  
    public class ViewLogPresenter : PresenterBase, IViewLogPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public ViewLogPresenter(string contextId) : base(contextId)
        {
            Log.Debug(m => m("ViewLogPresenter"));
        }

        public string LogDatabasePath => ObservationApiContext.LogDatabasePath;

        public void OnCreate(IViewLogView view)
        {
            // Flush first so entries still held in the buffer are in the database before the first
            // query.
            DbLoggerBuffer.Instance.Flush();

            UpdateEntries(view);
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Log);
        }

        public void ClearLogDatabase(IViewLogView view)
        {
            DbLoggerBuffer.Instance.DeleteAllLogEntries();
            UpdateEntries(view);
        }
        
        /// <summary>
        /// Starts false, so DEBUG entries are hidden and the title reads "Show" until the first
        /// toggle.
        /// </summary>
        private bool _showDebugEntries = false;
        const string ShowDebugEntriesTitle = "Show DEBUG entries";
        const string HideDebugEntriesTitle = "Hide DEBUG entries";

        public void ToggleDebugLogEntries(IViewLogView view)
        {
            _showDebugEntries = !_showDebugEntries;
            UpdateEntries(view);
        }

        public string GetToggleDebugLogEntriesTitle()
        {
            if (!_showDebugEntries) return ShowDebugEntriesTitle;
            else return HideDebugEntriesTitle;
        }

        /// <summary>
        /// Opens a new database context on each refresh and disposes it before the list is handed
        /// to the view.
        /// </summary>
        private void UpdateEntries(IViewLogView view)
        {
            List<LogEntry> logEntries;
            using (var logDb = LogDbContext.Create(ObservationApiContext.FileSystem, ObservationApiContext.LogDatabasePath))
            {
                // DateTime.UtcNow.Date is today's UTC midnight, passed with the DEBUG flag to
                // select entries.
                logEntries = logDb.GetLogEntries(DateTime.UtcNow.Date, _showDebugEntries);
            }
            
            view.SetEntries(logEntries);
        }
    }
}
