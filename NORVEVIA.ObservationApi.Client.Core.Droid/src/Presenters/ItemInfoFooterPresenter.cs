/*
 * Builds the key/value lines of the item info footer. The footer settings for the current trial,
 * location and user are cached in a field. UpdateItemInfoFooter loads them only when that cache is
 * empty, while OnAfterFooterSettingsChanged and ShowItemInfoFooter always reload them. The lines
 * are the selected properties' names and values followed by the selected item's extra info, and
 * the whole list goes to the view in one call.
 */
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class ItemInfoFooterPresenter : PresenterBase, IItemInfoFooterPresenter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private FooterSettings _footerSettings;

        /// <summary>
        /// Holds the view between create or resume and destroy; null after
        /// OnDestroyItemInfoFooterView.
        /// </summary>
        protected IItemInfoFooterView ActiveItemInfoFooterView { get; set; }

        protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

        public ItemInfoFooterPresenter(string contextId) : base(contextId)
        {
        }

        public void OnCreateItemInfoFooterView(IItemInfoFooterView view)
        {
            Log.Debug(message => message($"{nameof(OnCreateItemInfoFooterView)}"));
            ActiveItemInfoFooterView = view;
        }

        public void OnResumeItemInfoFooterView(IItemInfoFooterView view)
        {
            ActiveItemInfoFooterView = view;
            // Ensures the sheet item loader that UpdateItemInfoFooter reads exists when the view
            // resumes.
            ObservationApiContext.CreateSheetItemLoaderIfNotExists();
        }

        public void OnDestroyItemInfoFooterView()
        {
            ActiveItemInfoFooterView = null;
        }

        public void UpdateItemInfoFooter(IItemInfoFooterView view, bool refreshPropertiesList = true)
        {
            List<KeyValuePair<string, string>> allSelectedKeyValuePairs = new List<KeyValuePair<string, string>>();

            LoadFooterSettingsIfNeeded(false);
            // With no settings or no selected property ids, the footer holds only extra info.
            if (_footerSettings != null && _footerSettings.SelectedPropertyIds.Any())
            {
                if (refreshPropertiesList)
                {
                    // Callers pass false to skip refreshing the loader's property list.
                    SheetItemLoader.RefreshPropertiesList();
                }

                // Property lines keep the loader's list order, not the order of the selected ids.
                allSelectedKeyValuePairs.AddRange(SheetItemLoader.ListViewPropertyItems
                    .Where(i => _footerSettings.SelectedPropertyIds.Contains(i.Property.PropertyId))
                    .Select(i => new KeyValuePair<string, string>(i.Property.Name, i.PropertyValueString)));
            }

            // The selected item's extra info, if the loader has any, is appended after the
            // property lines.
            ItemExtraInfo itemExtraInfo = SheetItemLoader.GetItemExtraInfo(SheetItemLoader.SelectedItemId);
            if (itemExtraInfo != null)
            {
                allSelectedKeyValuePairs.AddRange(itemExtraInfo.Values.Select(ei => new KeyValuePair<string, string>(ei.Key, ei.Value)));
            }

            view.UpdateItemInfoFooterInView(allSelectedKeyValuePairs);
        }

        private void LoadFooterSettingsIfNeeded(bool forceReloadSettings)
        {
            if (_footerSettings == null || forceReloadSettings)
            {
                string currentTrialId = ObservationApiContext.SheetItemLoader.TrialUser.TrialId;
                string currentLocationId = ObservationApiContext.SheetItemLoader.Sheet.LocationId;
                string currentUserId = ObservationApiContext.Settings.CurrentUserId;
                _footerSettings = ObservationApiContext.Settings.GetFooterSettings(currentTrialId, currentLocationId, currentUserId);
            }
        }

        public void OnAfterFooterSettingsChanged(IItemInfoFooterView view)
        {
            // The reload must come first; otherwise UpdateItemInfoFooter would keep using the
            // cached settings.
            LoadFooterSettingsIfNeeded(true);
            UpdateItemInfoFooter(view);
        }

        public bool ShowItemInfoFooter()
        {
            LoadFooterSettingsIfNeeded(true);
            // Reloads on every call; if no settings are stored, the footer is shown.
            return _footerSettings?.ShowFooter ?? true;
        }
    }
}
