/*
 * Declares the log viewer presenter, which exposes the log database path, can clear the database,
 * and toggles whether debug entries appear.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IViewLogPresenter
    {
        string LogDatabasePath { get; }

        void OnCreate(IViewLogView view);
        void ClearLogDatabase(IViewLogView view);

        void ToggleDebugLogEntries(IViewLogView view);

        string GetToggleDebugLogEntriesTitle();
    }
}
