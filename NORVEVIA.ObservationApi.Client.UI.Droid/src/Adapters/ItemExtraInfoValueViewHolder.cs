/*
 * Holds a list row that shows one key/value pair of extra item info: the constructor finds the two
 * text views once, and BindExtraInfoValueView copies Key and Value into them each time the row is
 * bound.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ItemExtraInfoValueViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _txtKey;
        private readonly TextView _txtValue;

        public ItemExtraInfoValueViewHolder(View itemView) : base(itemView)
        {
            _txtKey = itemView.FindViewById<TextView>(Resource.Id.txtKey);
            _txtValue = itemView.FindViewById<TextView>(Resource.Id.txtValue);
        }

        public void BindExtraInfoValueView(Core.Models.ItemExtraInfoValue extraInfoValue)
        {
            // A null entry throws instead of clearing the views.
            if (extraInfoValue == null)
            {
                throw new ArgumentNullException(nameof(extraInfoValue));
            }

            _txtKey.Text = extraInfoValue.Key;
            _txtValue.Text = extraInfoValue.Value;
        }
    }
}
