/*
 * Reads and writes the footer configuration, which is stored per trial, location and user.
 * OnCreate looks up the settings for the current sheet's trial and location and the signed-in
 * user. It then fills the view with all sheet properties, the selected ids and the show switch.
 * SaveSettings writes a new settings object under the same three keys and then closes the view.
 */
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ConfigureFooterPresenter : PresenterBase, IConfigureFooterPresenter
    {
        public ConfigureFooterPresenter(string contextId) : base(contextId)
        {
        }

        public void OnCreate(IConfigureFooterView view)
        {
            string currentTrialId = ObservationApiContext.SheetItemLoader.TrialUser.TrialId;
            string currentLocationId = ObservationApiContext.SheetItemLoader.Sheet.LocationId;
            string currentUserId = ObservationApiContext.Settings.CurrentUserId;
            FooterSettings footerSettings = ObservationApiContext.Settings.GetFooterSettings(currentTrialId, currentLocationId, currentUserId);

            // With no stored settings, no property is preselected.
            view.SetProperties(ObservationApiContext.SheetItemLoader.Properties.ToList(), footerSettings?.SelectedPropertyIds ?? new string[0]);
            // With no stored settings, the footer switch starts on.
            view.SetShowFooterSwitch(footerSettings?.ShowFooter ?? true);
        }

        public void SaveSettings(IConfigureFooterView view, string[] selectedPropertyIds, bool showFooter)
        {
            // Only these two fields are set on the object that gets saved.
            FooterSettings newFooterSettings = new FooterSettings()
            {
                SelectedPropertyIds = selectedPropertyIds,
                ShowFooter = showFooter,
            };

            string currentTrialId = ObservationApiContext.SheetItemLoader.TrialUser.TrialId;
            string currentLocationId = ObservationApiContext.SheetItemLoader.Sheet.LocationId;
            string currentUserId = ObservationApiContext.Settings.CurrentUserId;
            ObservationApiContext.Settings.SaveFooterSettings(currentTrialId, currentLocationId, currentUserId, newFooterSettings);

            // The view is dismissed only after SaveFooterSettings has returned.
            view.DismissAfterSave();
        }
    }
}
