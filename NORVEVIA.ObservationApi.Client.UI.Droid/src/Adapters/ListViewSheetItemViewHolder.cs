/*
 * Caches the four views of a sheet-item row, found once by id in the constructor, so the list
 * adapter can set text, visibility, typeface and margins on each bind without new lookups.
 */
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ListViewSheetItemViewHolder : RecyclerView.ViewHolder
    {
        public TextView DisplayNameTextView { get; set; }
        public TextView DescriptionTextView { get; set; }
        public TextView BarcodeTextView { get; set; }
        /// <summary>
        /// The adapter casts this view's parameters to RelativeLayout.LayoutParams, so it must sit
        /// in a RelativeLayout.
        /// </summary>
        public LinearLayout ContentLinearLayout { get; set; }
        public ListViewSheetItemViewHolder(View itemView) : base(itemView)
        {
            DisplayNameTextView = itemView.FindViewById<TextView>(Resource.Id.observationItemsListItemDisplayValue);
            DescriptionTextView = itemView.FindViewById<TextView>(Resource.Id.observationItemsListItemDescription);
            BarcodeTextView = itemView.FindViewById<TextView>(Resource.Id.observationItemsListItemBarcode);
            ContentLinearLayout = itemView.FindViewById<LinearLayout>(Resource.Id.llContent);
        }
    }
}
