/*
 * Shows sheet groups as a RecyclerView list of grouped cards, with filtering by group name and a
 * click hub for every button and row in those cards. _originalSheetGroups is the full list given
 * at construction and serves the sheet lookups. _filteredSheetGroups is what is displayed, and it
 * starts out as that same list. The nested filter computes matching groups, and its PublishResults
 * swaps them in and refreshes the list. Clicks are routed by the ClickableViewTag on the view to
 * the edit-location and add-sheet events, or to sheet handling that depends on selection mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
    public class SheetsRecyclerAdapter : SheetRecyclerAdapterBase, View.IOnClickListener, View.IOnLongClickListener
    {
        private List<SheetGroup> _filteredSheetGroups;
        private readonly List<SheetGroup> _originalSheetGroups;
        private WeakReference<SheetsFragment> _fragmentWeak;
        private SheetGroupFilter _filter;

        public event EditLocationDelegate OnEditLocationClickListener;
        public event EditLocationDelegate OnAddSheetClickListener;

        /// <summary>
        /// The fragment is held weakly. Reading this property after the fragment has been collected
        /// throws ApplicationException instead of returning null.
        /// </summary>
        private SheetsFragment SheetsFragment
        {

            get
            {
                if (this._fragmentWeak.TryGetTarget(out var sheetOverview))
                {
                    return sheetOverview;
                }
                else
                {
                    throw new ApplicationException("SheetsFragment has been collected - WeakReference not found");
                }
            }
        }

        public override int ItemCount
        {
            get
            {
                return _filteredSheetGroups.Count;
            }
        }

        public override Filter Filter
        {
            get
            {
                return _filter;
            }
        }

        public SheetsRecyclerAdapter(SheetsFragment sheetsFragment, List<SheetGroup> sheetGroups)
        {
            _fragmentWeak = new WeakReference<SheetsFragment>(sheetsFragment);
            _originalSheetGroups = sheetGroups;
            // Both fields point at the same list object until a filter run publishes a new
            // filtered list.
            _filteredSheetGroups = sheetGroups;
            _selectedSheetIds = new List<string>();
            _filter = new SheetGroupFilter(this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Only the group at the last position is told it is last, which gives it full bottom
            // padding.
            var sheetGroup = _filteredSheetGroups[position];
            (holder as GroupedSheetsCardViewHolder).SetSheetGroup(this.SheetsFragment.Presenter, sheetGroup, this, position == this.ItemCount - 1, _selectionModeEnabled, _selectedSheetIds);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.GroupedSheetsCardView, parent, false);
            // The sheet label is upper-cased once per created holder. The item view's Tag then
            // refers back to that holder.
            var viewHolder = new GroupedSheetsCardViewHolder(itemView, SheetsFragment.Presenter.SheetText.ToUpper());
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        /// <summary>
        /// Each view wired to this listener carries a ClickableViewTag. Sheet rows toggle selection
        /// while selection mode is on and open the sheet otherwise.
        /// </summary>
        public void OnClick(View v)
        {
            var clickableViewTag = v.Tag as ClickableViewTag;
            switch (clickableViewTag.Type)
            {
                case ClickableViewTag.ClickableTypeEditLocation:
                    this.OnEditLocationClickListener?.Invoke(clickableViewTag.Id);
                    break;
                case ClickableViewTag.ClickableTypeAddSheet:
                    this.OnAddSheetClickListener?.Invoke(clickableViewTag.Id);
                    break;
                case ClickableViewTag.ClickableTypeSheet:
                    if (_selectionModeEnabled)
                    {
                        SwitchSelection(clickableViewTag);
                    }
                    else
                    {
                        OnSheetClicked(clickableViewTag.Id, clickableViewTag.GroupId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only sheet rows react to a long press. For other tags it returns false, so Android does
        /// not treat the event as consumed.
        /// </summary>
        public bool OnLongClick(View v)
        {
            var clickableViewTag = v.Tag as ClickableViewTag;
            if (clickableViewTag.Type == ClickableViewTag.ClickableTypeSheet)
            {
                return OnSheetLongClicked(v, clickableViewTag.Id, clickableViewTag.GroupId);
            }

            return false;
        }

        /// <summary>
        /// A sheet is drawn as a row inside its group's card, so the whole card at that group's
        /// position in the filtered list is rebound.
        /// </summary>
        public override void NotifySheetChanged(string sheetId, string locationId)
        {
            var locationToUpdate = this._filteredSheetGroups.FirstOrDefault(s => s.GroupId == locationId);
            var itemPosition = this._filteredSheetGroups.IndexOf(locationToUpdate);
            NotifyItemChanged(itemPosition);
        }

        /// <summary>
        /// Searches the unfiltered groups, so sheets in groups hidden by the current filter are
        /// still found.
        /// </summary>
        public override Sheet GetSheet(string sheetId, string locationId)
        {
            var sheetGroup = _originalSheetGroups.FirstOrDefault(s => s.GroupId == locationId);
            if (sheetGroup == null)
            {
                return null;
            }

            return sheetGroup.Sheets.FirstOrDefault(s => s.SheetId == sheetId);
        }

        public override Sheet GetSheet(string sheetId)
        {
            var sheetGroup = _originalSheetGroups.FirstOrDefault(sg => sg.Sheets.Any(s => s.SheetId == sheetId));
            if (sheetGroup == null)
            {
                return null;
            }

            var sheets = sheetGroup.Sheets;
            if (sheets == null) 
            {
                return null;
            }

            return sheets.FirstOrDefault(s => s.SheetId == sheetId);
        }

        /// <summary>
        /// Returns true when the sheet's group holds exactly one sheet. If no group contains the
        /// id, the count falls back to 1 and the result is also true.
        /// </summary>
        public override bool IsFirstSheet(string sheetId)
        {
            var sheetGroup = _originalSheetGroups.FirstOrDefault(sg => sg.Sheets.Any(s => s.SheetId == sheetId));
            var sheetGroupCount = sheetGroup?.Sheets?.Count ?? 1;
            return sheetGroupCount == 1; 
        }

        /// <summary>
        /// Every mode change starts from an empty selection. Entering the mode with an id selects
        /// just that sheet. Entering it without an id preselects every sheet with local changes in
        /// the currently visible groups.
        /// </summary>
        protected override void AfterSetSelectionModeEnabled(string selectedSheetId)
        {
            _selectedSheetIds = new List<string>();

            if (_selectionModeEnabled)
            {
                if (!String.IsNullOrEmpty(selectedSheetId))
                {
                    _selectedSheetIds.Add(selectedSheetId);
                }
                else
                {
                    _selectedSheetIds = _filteredSheetGroups
                        .SelectMany(sg => sg.Sheets)
                        .Where(s => SheetsFragment.Presenter.IsSheetWithLocalChanges(s.SheetId))
                        .Select(s => s.SheetId)
                        .ToList();
                }
            }
        }

        private class SheetGroupFilter : Filter
        {
            private readonly SheetsRecyclerAdapter _adapter;

            public SheetGroupFilter(SheetsRecyclerAdapter adapter)
            {
                this._adapter = adapter;
            }

            /// <summary>
            /// Android runs this off the UI thread. A null constraint returns results with no
            /// Values, and PublishResults then returns early.
            /// </summary>
            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var results = new FilterResults();
                var filteredResults = new List<SheetGroup>();
                if (constraint == null)
                {
                    return results;
                }

                if (_adapter._originalSheetGroups != null && _adapter._originalSheetGroups.Any())
                {
                    var query = constraint.ToString() ?? "";
                    var trimmedQuery = query.Trim();

                    // Each space-separated word must appear in the group name. For "  nor  alp "
                    // the trim gives "nor  alp", which splits into "nor", "", "alp". The empty
                    // word matches any name, so "Alpha North" passes. An empty query matches every
                    // group.
                    var searchTexts = trimmedQuery.Split(' ');

                    filteredResults.AddRange(_adapter._originalSheetGroups.Where(sheetGroup => searchTexts.All(searchText => MatchFunc(sheetGroup, searchText))));
                }

                // The groups are wrapped as Java objects because FilterResults.Values has to be a
                // Java object.
                results.Values = Java.Lang.Object.FromArray(filteredResults.Select(r => r.ToJavaObject()).ToArray<Java.Lang.Object>());
                results.Count = filteredResults.Count;
                constraint.Dispose();

                return results;
            }

            /// <summary>
            /// A case-insensitive substring test on the group name only; sheet names and
            /// descriptions are not searched.
            /// </summary>
            private bool MatchFunc(SheetGroup sheetGroup, string text)
            {
                return sheetGroup.GroupName.ToLower().Contains(text.ToLower());
            }

            /// <summary>
            /// Runs on the UI thread with the output of PerformFiltering. Any null input is logged
            /// and leaves the displayed list unchanged.
            /// </summary>
            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                if (constraint == null)
                {
                    Log.Error(m => m("PublishResults - constraint is null"));
                    return;
                }

                if (results == null)
                {
                    Log.Error(m => m("PublishResults - results is null"));
                    return;
                }

                if (results.Values == null)
                {
                    Log.Error(m => m("PublishResults - results.Values is null"));
                    return;
                }


                if (_adapter == null)
                {
                    Log.Error(m => m("PublishResults - _adapter is null"));
                    return;
                }

                using (var values = results.Values)
                {
                    var array = values.ToArray<Java.Lang.Object>();

                    var newValues = new List<SheetGroup>();

                    foreach (var javaObj in array)
                    {
                        // Entries that cannot be converted back are logged and skipped, so the
                        // published list may hold fewer groups than results.Count.
                        var netObj = javaObj.ToNetObject<SheetGroup>();
                        if (netObj == null)
                        {
                            Log.Error(m => m("PublishResults - Unable to cast Java.Lang.Object to Sheet using ToNetObject"));
                        }
                        else
                        {
                            newValues.Add(netObj);
                        }
                    }

                    // Only the displayed list is replaced; _originalSheetGroups stays intact for
                    // later filter runs and lookups.
                    _adapter._filteredSheetGroups = newValues;
                }

                // A full refresh is used because the set and order of groups may have changed
                // completely.
                _adapter.NotifyDataSetChanged();

                constraint.Dispose();
                results.Dispose();
            }
        }
    }
}
