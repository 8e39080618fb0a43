/*
 * Adapts an observable collection of deep search sheet cell models to a RecyclerView. Each row is
 * inflated from the DeepSearchSheetView layout. Binding hands the holder the sheet's texts and a
 * closure that passes that row's TrialSheet to the click callback given by the caller.
 */
using System;
using System.Collections.ObjectModel;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// The sheets holding the item picked in the deep search, in rows of DeepSearchSheetViewHolder
    /// with the sheet's display name and description.
    /// </summary>
    public class DeepSearchSheetRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Held by reference, and ItemCount reads its Count on every call, so the row count follows
        /// the collection's current size.
        /// </summary>
        private readonly ObservableCollection<DeepSearchSheetCellModel> _sheets;
        private readonly Action<TrialSheet> _onSheetClicked;

        public DeepSearchSheetRecyclerAdapter(ObservableCollection<DeepSearchSheetCellModel> sheets, Action<TrialSheet> onSheetClicked)
        {
            _sheets = sheets;
            _onSheetClicked = onSheetClicked;
        }

        public override int ItemCount => _sheets.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DeepSearchSheetView, parent, false);
            return new DeepSearchSheetViewHolder(itemView);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The closure captures this row's sheet, so a recycled holder rebound to another
            // position gets a fresh callback for its new sheet.
            var sheet = _sheets[position].TrialSheet;
            ((DeepSearchSheetViewHolder)holder).BindItem(sheet.DisplayName, sheet.Description, () => _onSheetClicked(sheet));
        }
    }
}
