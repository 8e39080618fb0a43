/*
 * Binds one group of sheets into a card: a group header, an edit button and an add-sheet footer
 * that presenter permissions show or hide, and one row per sheet. SetSheetGroup is the entry point
 * on every bind. It sets padding from the card's position, configures the header and footer, and
 * then calls AddSheets. AddSheets reuses the rows already inside the card, trimming or appending
 * until their count equals the group's sheet count, then rewrites every row. All listeners point
 * back to the adapter, which reads the ClickableViewTag on the tapped view to decide what happens.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using System;
using System.Linq;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
    public class GroupedSheetsCardViewHolder : RecyclerView.ViewHolder
    {
        private TextView _txtLocationName;
        private TextView _txtLocationOwnerName;
        private Button _btnEditLocation;
        private LinearLayout _llSheetsContent; // Holds Sheets
        private RelativeLayout _rlLocationFooter;
        private LinearLayout _llSperatorFooter;
        private LinearLayout _llAddSheet;
        private LinearLayout _llMain;
        private string _locationId;

        /// <summary>
        /// Views are looked up once per holder. The translated sheet label is fixed for the
        /// holder's lifetime, so binding never touches it again.
        /// </summary>
        public GroupedSheetsCardViewHolder(View itemView, string sheetTranslation) : base(itemView)
        {
            _txtLocationName = itemView.FindViewById<TextView>(Resource.Id.txtLocationName);
            _txtLocationOwnerName = itemView.FindViewById<TextView>(Resource.Id.txtLocationOwnerName);
            _btnEditLocation = itemView.FindViewById<Button>(Resource.Id.btnEditLocation);
            _llSheetsContent = itemView.FindViewById<LinearLayout>(Resource.Id.llSheetsHolder);
            _rlLocationFooter = itemView.FindViewById<RelativeLayout>(Resource.Id.rlLocationFooter);
            _llSperatorFooter = itemView.FindViewById<LinearLayout>(Resource.Id.llSeperatorFooter);
            _llAddSheet = itemView.FindViewById<LinearLayout>(Resource.Id.llAddSheet);
            _llMain = itemView.FindViewById<LinearLayout>(Resource.Id.llMain);

            // Set translated Sheet Text
            itemView.FindViewById<TextView>(Resource.Id.txtSheet).Text = sheetTranslation;
        }

        public void SetSheetGroup(ISheetOverviewPresenter presenter, SheetGroup sheetGroup, SheetsRecyclerAdapter onClickListener, bool isLastGroup, bool selectionModeEnabled, List<string> selectedSheetIds)
        {
            // Adjacent cards each contribute half the margin, so the gap between them equals the
            // outer edge. On a 2x screen, 8dp is 16px: the first card gets 16 on top and 8 below,
            // the next gets 8 on top, and the gap between them is 16.
            int itemMarginInPixel = (int)DpConverter.DpToPixels(8);

            // First && Single Element
            if (AdapterPosition == 0)
            {
                _llMain.SetPadding(itemMarginInPixel, itemMarginInPixel, itemMarginInPixel, itemMarginInPixel / 2);
            }
            // Last Element
            else if (isLastGroup)
            {
                _llMain.SetPadding(itemMarginInPixel, itemMarginInPixel / 2, itemMarginInPixel, itemMarginInPixel);
            }
            // Middle Elements
            else
            {
                _llMain.SetPadding(itemMarginInPixel, itemMarginInPixel / 2, itemMarginInPixel, itemMarginInPixel / 2);
            }

            _locationId = sheetGroup.GroupId;
            _txtLocationName.Text = sheetGroup.GroupName;
            _txtLocationOwnerName.Visibility = string.IsNullOrEmpty(sheetGroup.GroupDescription) ? ViewStates.Gone : ViewStates.Visible;
            _txtLocationOwnerName.Text = sheetGroup.GroupDescription;

            // The tag is written on every bind, even when the button is hidden, so the adapter
            // always sees the current group's id.
            _btnEditLocation.Tag = new ClickableViewTag { Type = ClickableViewTag.ClickableTypeEditLocation, Id = sheetGroup.GroupId };

            // The listener is cleared in the hidden branch so that a recycled card which allowed
            // editing for an earlier group does not keep responding.
            if (presenter.EditLocationsAllowed)
            {
                _btnEditLocation.Visibility = ViewStates.Visible;
                _btnEditLocation.SetOnClickListener(onClickListener);
            }
            else
            {
                _btnEditLocation.Visibility = ViewStates.Gone;
                _btnEditLocation.SetOnClickListener(null);
            }

            // The footer and its separator are shown or hidden together, and the listener is
            // removed when adding is not allowed.
            if (presenter.AddSheetsAllowedForTrial)
            {
                _rlLocationFooter.Visibility = ViewStates.Visible;
                _llSperatorFooter.Visibility = ViewStates.Visible;
                _llAddSheet.Tag = new ClickableViewTag { Type = ClickableViewTag.ClickableTypeAddSheet, Id = sheetGroup.GroupId };
                _llAddSheet.SetOnClickListener(onClickListener);
            }
            else
            {
                _rlLocationFooter.Visibility = ViewStates.Gone;
                _llSperatorFooter.Visibility = ViewStates.Gone;
                _llAddSheet.SetOnClickListener(null);
            }

            AddSheets(presenter, sheetGroup, onClickListener, selectionModeEnabled, selectedSheetIds);
        }

        /// <summary>
        /// Brings the row container in line with sheetGroup.Sheets without rebuilding it. Surplus
        /// rows are removed from the end, missing rows are appended with listeners attached, and
        /// then every row is refreshed from the sheet at the same index.
        /// </summary>
        private void AddSheets(ISheetOverviewPresenter presenter, SheetGroup sheetGroup, SheetsRecyclerAdapter onClickListener, bool selectionModeEnabled, List<string> selectedSheetIds)
        {
            // Delete removed Sheets
            if (_llSheetsContent.ChildCount > sheetGroup.Sheets.Count)
            {
                // Removes from the last child downwards. With 5 rows and 3 sheets, i=5 removes
                // index 4, i=4 removes index 3, and the loop stops at i=3.
                for (int i = _llSheetsContent.ChildCount; i > sheetGroup.Sheets.Count; i--)
                {
                    var child = _llSheetsContent.GetChildAt(i - 1);
                    _llSheetsContent.RemoveView(child);
                }
            }

            // Add new Sheets
            if (_llSheetsContent.ChildCount < sheetGroup.Sheets.Count)
            {
                // One 56dp full-width LayoutParams instance is shared by all rows appended in this
                // pass, then disposed after the loop.
                var layoutParams = new LinearLayout.LayoutParams(
                    LinearLayout.LayoutParams.MatchParent,
                    (int)DpConverter.DpToPixels(56)
                    );

                for (int i = _llSheetsContent.ChildCount; i < sheetGroup.Sheets.Count; i++)
                {
                    var sheetCardViewItem = new SheetCardViewItem(ItemView.Context, isInGroupedList: true);
                    _llSheetsContent.AddView(sheetCardViewItem);
                    sheetCardViewItem.LayoutParameters = layoutParams;
                    
                    // Click and long-click both go to the adapter; the tag set below tells it
                    // which sheet and group was hit.
                    sheetCardViewItem.SetOnSheetClickListener(onClickListener);
                    sheetCardViewItem.SetOnSheetLongClickListener(onClickListener);
                }

                layoutParams.Dispose();
            }

            // Update Sheet Data
            for (int i = 0; i < sheetGroup.Sheets.Count; i++)
            {
                var sheet = sheetGroup.Sheets[i];

                // Rows added by this method are SheetCardViewItems, and after the trim and append
                // steps there is exactly one per sheet index.
                var sheetCardViewItem = _llSheetsContent.GetChildAt(i) as SheetCardViewItem;

                var sheetDescription = presenter.GetSheetDescription(sheet);

                var sheetWithLocalChanges = presenter.IsSheetWithLocalChanges(sheet.SheetId);

                // Either an outdated or an expired sheet counts as an error and colours its
                // description with outdated_color.
                var sheetOutdatedError = presenter.IsSheetOutdated(sheet) || presenter.IsSheetExpired(sheet);

                // Only the final row hides its separator line.
                var lastSheetItemInGroup = (i == sheetGroup.Sheets.Count - 1);

                sheetCardViewItem.SeperatorLine.Visibility = lastSheetItemInGroup ? ViewStates.Gone : ViewStates.Visible;
                sheetCardViewItem.ToSyncLabel.Visibility = sheetWithLocalChanges ? ViewStates.Visible : ViewStates.Gone;
                sheetCardViewItem.SheetDescriptionTextView.Visibility = string.IsNullOrEmpty(sheetDescription) ? ViewStates.Gone : ViewStates.Visible;
                sheetCardViewItem.SheetDescriptionTextView.Text = sheetDescription;
                sheetCardViewItem.SheetDipslayNameTextView.Text = presenter.GetSheetDisplayName(sheet);

                var sheetDescriptionColor = sheetOutdatedError ? AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context, Resource.Color.outdated_color) : AndroidX.Core.Content.ContextCompat.GetColor(ItemView.Context, Resource.Color.detail_text_color);
                sheetCardViewItem.SheetDescriptionTextView.SetTextColor(new Android.Graphics.Color(sheetDescriptionColor));

                // GroupId travels with the sheet id so the adapter can find the sheet's group when
                // it handles clicks and long clicks.
                sheetCardViewItem.SetClickableViewTag(new ClickableViewTag
                {
                    Type = ClickableViewTag.ClickableTypeSheet,
                    Id = sheet.SheetId,
                    GroupId = sheetGroup.GroupId
                });

                sheetCardViewItem.SheetSelectedCheckBox.Visibility = selectionModeEnabled ? ViewStates.Visible : ViewStates.Gone;
                // A box is checked only in selection mode and only when its sheet id is in
                // selectedSheetIds. Outside selection mode it is always unchecked.
                sheetCardViewItem.SheetSelectedCheckBox.Checked = selectionModeEnabled && selectedSheetIds.Contains(sheet.SheetId);
            }
        }
    }
}
