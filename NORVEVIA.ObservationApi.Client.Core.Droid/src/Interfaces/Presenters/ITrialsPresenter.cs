/*
 * Declares the trials screen presenter, which adds trial listing to synchronization. The view is
 * passed on resume and refresh. Per-trial helpers give display texts, expiry and status updates,
 * and other members give totals across all trials.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ITrialsPresenter : ISynchronizePresenter
    {
        TrialViewModel[] Trials { get; }
        string NoTrialsMessage { get; }

        void OnResume(ITrialsView trialsView);

        string GetTrialDisplayName(TrialViewModel trial);

        string GetTrialDescription(TrialViewModel trial);

        void RefreshTrials(ITrialsView view);

        bool IsTrialExpired(TrialViewModel trial);

        int GetTotalSheetCount();
        bool AnyTrialHasLocalChanges();
        void UpdateTrialStatus(TrialViewModel trial);
    }
}
