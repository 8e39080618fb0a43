/*
 * Shared base for sheet list adapters that keeps the selection-mode flag and the list of selected
 * sheet IDs, and turns row clicks into the public click and long-click events. Subclasses own the
 * sheet data. They must also create _selectedSheetIds before SwitchSelection is used, because the
 * base never assigns it.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
    public abstract class SheetRecyclerAdapterBase : RecyclerView.Adapter
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public event SheetClickDelegate OnSheetClickListener;
        public event SheetLongClickDelegate OnSheetLongClickListener;

        protected List<string> _selectedSheetIds;
        protected bool _selectionModeEnabled;

        public List<string> SelectedSheetIds => _selectedSheetIds;
        public bool SelectionModeEnabled => _selectionModeEnabled;

        protected void OnSheetClicked(string sheetId, string locationId)
        {
            this.OnSheetClickListener?.Invoke(sheetId, locationId);
        }

        /// <summary>
        /// Returns true only when a subscriber exists, so Android treats the long click as
        /// consumed; with no subscriber the press falls through.
        /// </summary>
        protected bool OnSheetLongClicked(View v, string sheetId, string locationId)
        {
            if (this.OnSheetLongClickListener != null)
            {
                this.OnSheetLongClickListener(v, sheetId, locationId);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The flag is set before the hook runs because the hook reads it. The full refresh
        /// afterwards lets every row show or hide its selection state.
        /// </summary>
        public void SetSelectionModeEnabled(bool enabled, string selectedSheetId = null)
        {
            _selectionModeEnabled = enabled;

            this.AfterSetSelectionModeEnabled(selectedSheetId);

            this.NotifyDataSetChanged();
        }

        protected abstract void AfterSetSelectionModeEnabled(string selectedSheetId);

        /// <summary>
        /// Toggles membership: an ID already in the list is removed and any other ID is added, then
        /// only that row is refreshed.
        /// </summary>
        protected void SwitchSelection(ClickableViewTag clickableViewTag)
        {
            var sheetId = clickableViewTag.Id;

            if (_selectedSheetIds.Contains(sheetId))
            {
                _selectedSheetIds.Remove(sheetId);
            }
            else
            {
                _selectedSheetIds.Add(sheetId);
            }

            this.NotifySheetChanged(clickableViewTag.Id, clickableViewTag.GroupId);
        }

        public abstract Android.Widget.Filter Filter { get; }
        public abstract void NotifySheetChanged(string sheetId, string locationId);
        public abstract Sheet GetSheet(string sheetId, string locationId);
        public abstract Sheet GetSheet(string sheetId);
        public abstract bool IsFirstSheet(string sheetId);
    }
}
