using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard
{
    /// <summary>
    /// The location-properties page. Its values stay in the locations loader; the presenter checks
    /// and persists them when the sheet is saved.
    /// </summary>
    public partial class AddSheetWizardActivity
    {
        partial void CreateLocationPropertiesFragment(ref Fragment fragment)
        {
            fragment = EditLocationFragment.CreateInstance(UserId, TrialId, Presenter.SelectedLocationOwnerId, Presenter.MutableSheet?.LocationId);
        }
    }
}
