/*
 * View contract for editing a location. The presenter reads the user, trial, location and owner
 * ids, signals when property values are loaded, and sets the titles.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IEditLocationView
    {
        string UserId { get; }
        string TrialId { get; }
        string LocationId { get; }
        string LocationOwnerId { get; }

        void OnLocationPropertyValuesLoaded();

        void SetTitle(string displayName);
        void ShowErrorMesssage(string dialogTitle, string errorMessage);
        void SetWizardTitle(string title);
    }
}
