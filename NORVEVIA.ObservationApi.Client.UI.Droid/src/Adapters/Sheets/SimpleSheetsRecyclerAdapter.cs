/*
 * Shows a flat, ungrouped list of sheets in a RecyclerView, with text filtering and a multi-select
 * mode. The adapter keeps a full list and a filtered list. Row count, binding and change notices
 * use the filtered list, while GetSheet searches the full one. SheetFilter builds a new filtered
 * list on Android's filter worker thread and swaps it in when results are published. Each row gets
 * a tag carrying its sheet ID and sends its clicks back to the adapter, which either toggles
 * selection or raises the base class click events.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.JavaHelpers;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Java.Lang;
using Object = Java.Lang.Object;
using System;
using System.Linq;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
    public class SimpleSheetsRecyclerAdapter : SheetRecyclerAdapterBase, View.IOnClickListener, View.IOnLongClickListener
    {
        public const string ClickableTypeEditLocation = "EditLocation";
        public const string ClickableTypeSheet = "Sheet";
        public const string ClickableTypeAddSheet = "AddSheet";

        /// <summary>
        /// Replaced wholesale by SheetFilter.PublishResults; it starts as the same list object as
        /// _originalSheets.
        /// </summary>
        private List<Sheet> _filteredSheets;

        private readonly List<Sheet> _originalSheets;
        /// <summary>
        /// Held weakly so the adapter does not keep the fragment alive. The SheetsFragment property
        /// throws ApplicationException once the fragment has been collected, so presenter lookups
        /// through it throw rather than return null.
        /// </summary>
        private readonly WeakReference<SheetsFragment> _fragmentWeak;
        private readonly SheetFilter _filter;
        private SheetsFragment SheetsFragment
        {
            get
            {
                SheetsFragment fragment = null;
                _fragmentWeak.TryGetTarget(out fragment);

                if (fragment != null)
                    return fragment;

                throw new System.ApplicationException("SheetsFragment has been collected - WeakReference not found");
            }
        }

        public override int ItemCount => this._filteredSheets.Count;

        public override Filter Filter => _filter;

        public SimpleSheetsRecyclerAdapter(SheetsFragment sheetsFragment, List<Sheet> sheets)
        {
            _fragmentWeak = new WeakReference<SheetsFragment>(sheetsFragment);
            _originalSheets = sheets;
            _filteredSheets = sheets;
            _selectedSheetIds = new List<string>();
            _filter = new SheetFilter(this);
        }

        /// <summary>
        /// Passes position == ItemCount - 1 so that only the last visible row hides its separator
        /// line. For example, with 3 filtered sheets, position 2 is the last.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var sheet = _filteredSheets[position];

            (holder as SimpleSheetViewHoler).SetSheet(
                sheet,
                this.SheetsFragment.Presenter,
                position == ItemCount - 1,
                _selectionModeEnabled,
                _selectedSheetIds,
                this);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new SimpleSheetViewHoler(new CustomViews.SheetCardViewItem(parent.Context, false));
        }

        /// <summary>
        /// In selection mode a tap toggles the tapped sheet's selection instead of opening it.
        /// </summary>
        public void OnClick(View v)
        {
            var clickableViewTag = (v.Tag as ClickableViewTag);

            if (this._selectionModeEnabled)
            {
                SwitchSelection(clickableViewTag);

                return;
            }

            OnSheetClicked(clickableViewTag.Id, clickableViewTag.GroupId);
        }

        public bool OnLongClick(View v)
        {
            var clickableViewTag = (v.Tag as ClickableViewTag);

            return this.OnSheetLongClicked(v, clickableViewTag.Id, clickableViewTag.GroupId);
        }

        /// <summary>
        /// Looks the sheet up in the filtered list so that the position matches what the
        /// RecyclerView shows. locationId is not used because these sheets are not grouped.
        /// </summary>
        public override void NotifySheetChanged(string sheetId, string locationId)
        {
            Sheet sheet = this._filteredSheets.FirstOrDefault(s => s.SheetId == sheetId);
            int pos = this._filteredSheets.IndexOf(sheet);

            this.NotifyItemChanged(pos);
        }

        public override Sheet GetSheet(string sheetId, string locationId)
        {
            return GetSheet(sheetId);
        }

        /// <summary>
        /// Searches the unfiltered list, so sheets hidden by the current filter are still found;
        /// returns null when no ID matches.
        /// </summary>
        public override Sheet GetSheet(string sheetId)
        {
            return this._originalSheets.FirstOrDefault(s => s.SheetId == sheetId);
        }

        public override bool IsFirstSheet(string sheetId)
        {
            // Simple sheets are not grouped
            Log.Warn(m => m($"IsFirstSheet - returned true because sheets are not grouped (SimpleSheetsRecyclerAdapter)"));
            return true;
        }

        /// <summary>
        /// With an ID, enabling adds just that sheet to the current selection. Without one, the
        /// selection is replaced by every currently filtered sheet that has local changes.
        /// Disabling leaves the list untouched.
        /// </summary>
        protected override void AfterSetSelectionModeEnabled(string selectedSheetId)
        {
            if (_selectionModeEnabled)
            {
                if (!string.IsNullOrEmpty(selectedSheetId))
                {
                    _selectedSheetIds.Add(selectedSheetId);
                }
                else
                {
                    _selectedSheetIds = _filteredSheets
                        .Where(s => SheetsFragment.Presenter.IsSheetWithLocalChanges(s.SheetId))
                        .Select(s => s.SheetId)
                        .ToList();
                }
            }
        }

        private class SheetFilter : Filter
        {
            private readonly SimpleSheetsRecyclerAdapter _adapter;
            public SheetFilter(SimpleSheetsRecyclerAdapter adapter)
            {
                this._adapter = adapter;
            }

            /// <summary>
            /// Splits the constraint on single spaces and keeps a sheet only if every token matches
            /// it. For example, "pump room" keeps a sheet whose name holds "pump" and whose
            /// description holds "room". A null constraint returns results with no Values, which
            /// PublishResults logs and ignores.
            /// </summary>
            protected override FilterResults PerformFiltering(ICharSequence constraint)
            {
                FilterResults result = new FilterResults();
                List<Sheet> returnList = new List<Sheet>();

                if (constraint == null)
                    return result;

                if (this._adapter._originalSheets != null && this._adapter._originalSheets.Any())
                {
                    var searchTexts = (constraint.ToString() ?? string.Empty).Trim().Split(' ');

                    returnList.AddRange(this._adapter._originalSheets
                        .Where(sheet =>
                            searchTexts.All(searchText => MatchFunc(sheet, searchText))
                        )
                    );
                }

                // The matches are wrapped as Java objects because FilterResults.Values holds a
                // Java object rather than .NET objects.
                result.Values = FromArray(returnList.Select(r => r.ToJavaObject()).ToArray());
                result.Count = returnList.Count;
                constraint.Dispose();

                return result;
            }

            /// <summary>
            /// Compares case-insensitively against the presenter's display name and description,
            /// and falls back to the sheet's own fields when no presenter is available.
            /// </summary>
            private bool MatchFunc(Sheet sheet, string text)
            {
                var presenter = this._adapter.SheetsFragment?.Presenter;
                var sheetDisplayName = presenter?.GetSheetDisplayName(sheet) ?? sheet.DisplayName;
                var sheetDescription = presenter?.GetSheetDescription(sheet) ?? sheet.Description;

                return sheetDisplayName.ToLower().Contains(text.ToLower()) ||
                    sheetDescription.ToLower().Contains(text.ToLower());
            }

            /// <summary>
            /// Each guard logs and returns without touching the adapter, so the previous filtered
            /// list stays on screen.
            /// </summary>
            protected override void PublishResults(ICharSequence constraint, FilterResults results)
            {
                if (constraint == null)
                {
                    Log.Error(m => m($"PublishResults - constraint is null"));

                    return;
                }

                if (results == null)
                {
                    Log.Error(m => m($"PublishResults - results is null"));

                    return;
                }

                if (results.Values == null)
                {
                    Log.Error(m => m($"PublishResults - results.Values is null"));

                    return;
                }

                if (this._adapter == null)
                {
                    Log.Error(m => m($"PublishResults - _adapter is null"));

                    return;
                }

                using (var values = results.Values)
                {
                    var javaObjects = values.ToArray<Object>();
                    var sheets = new List<Sheet>();

                    // Items that fail conversion back to Sheet are logged and dropped rather than
                    // aborting the whole update.
                    foreach (Object obj in javaObjects)
                    {
                        var item = obj.ToNetObject<Sheet>();

                        if (item == null)
                        {
                            Log.Error(m => m($"PublishResults - Unable to cast Java.Lang.Object to Sheet using ToNetObject"));

                            continue;
                        }

                        sheets.Add(item);
                    }

                    this._adapter._filteredSheets = sheets;
                }

                // A full refresh is needed because the row count and order may have changed.
                this._adapter.NotifyDataSetChanged();
                constraint.Dispose();
                results.Dispose();
            }
        }
    }

    /// <summary>
    /// Row holder for SimpleSheetsRecyclerAdapter; all of its state is pushed in by SetSheet on
    /// each bind.
    /// </summary>
    public class SimpleSheetViewHoler : RecyclerView.ViewHolder
    {
        public SimpleSheetViewHoler(View itemView) : base(itemView)
        {
        }

        public void SetSheet(Sheet sheet, Core.Interfaces.Presenters.ISheetOverviewPresenter presenter,
            bool isLastSheet, bool selectionModeEnabled, List<string> selectedSheetIds, SimpleSheetsRecyclerAdapter adapter)
        {
            var sheetCardViewItem = ItemView as CustomViews.SheetCardViewItem;

            var description = presenter.GetSheetDescription(sheet);
            var isLocalChange = presenter.IsSheetWithLocalChanges(sheet.SheetId);
            // Expired sheets are treated the same as outdated ones and get the outdated
            // description colour.
            var isOutdated = presenter.IsSheetOutdated(sheet) || presenter.IsSheetExpired(sheet);

            sheetCardViewItem.SeperatorLine.Visibility = isLastSheet ? ViewStates.Gone : ViewStates.Visible;
            sheetCardViewItem.ToSyncLabel.Visibility = isLocalChange ? ViewStates.Visible : ViewStates.Gone;
            sheetCardViewItem.SheetDescriptionTextView.Visibility = string.IsNullOrEmpty(description) ? ViewStates.Gone : ViewStates.Visible;
            sheetCardViewItem.SheetDescriptionTextView.Text = description;
            sheetCardViewItem.SheetDipslayNameTextView.Text = presenter.GetSheetDisplayName(sheet);
            var desiredTextColor = isOutdated ? AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context, Resource.Color.outdated_color) : AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context, Resource.Color.detail_text_color);
            sheetCardViewItem.SheetDescriptionTextView.SetTextColor(new Android.Graphics.Color(desiredTextColor));
            // The tag carries only the type and the sheet ID; the adapter's click handlers read it
            // to know which sheet was tapped.
            sheetCardViewItem.SetClickableViewTag(new ClickableViewTag()
            {
                Type = SimpleSheetsRecyclerAdapter.ClickableTypeSheet,
                Id = sheet.SheetId
            });
            sheetCardViewItem.SheetSelectedCheckBox.Visibility = selectionModeEnabled ? ViewStates.Visible : ViewStates.Gone;
            // A sheet left in selectedSheetIds shows as unchecked while selection mode is off.
            sheetCardViewItem.SheetSelectedCheckBox.Checked = selectionModeEnabled && selectedSheetIds.Contains(sheet.SheetId);

            sheetCardViewItem.SetOnSheetClickListener(adapter);
            sheetCardViewItem.SetOnSheetLongClickListener(adapter);
        }
    }
}
