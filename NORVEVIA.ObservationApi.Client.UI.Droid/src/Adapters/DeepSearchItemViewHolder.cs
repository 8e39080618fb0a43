/*
 * Binds one search result Item into a list row with three text views and passes taps on the row to
 * a per-item callback. The constructor looks up the views once and registers the holder as the
 * row's click listener. BindItem must run on each reuse so that OnClicked and the texts match the
 * current item.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.Views;
using Android.Widget;
using System;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class DeepSearchItemViewHolder : DefaultPropertyValueViewHolder, View.IOnClickListener
    {
        public TextView DisplayNameText { get; private set; }

        public TextView DescriptionNameText { get; private set; }

        public TextView BarcodeText { get; private set; }

        public Action OnClicked { get; private set; }

        public DeepSearchItemViewHolder(View view) : base(view)
        {
            this.DisplayNameText = view.FindViewById<TextView>(Resource.Id.DisplayNameText);
            this.DescriptionNameText = view.FindViewById<TextView>(Resource.Id.DescriptionText);
            this.BarcodeText = view.FindViewById<TextView>(Resource.Id.BarcodeText);

            view.SetOnClickListener(this);
        }

        public void BindItem(Item item, Action onClick)
        {
            this.OnClicked = onClick;

            this.DisplayNameText.Text = item.DisplayName;
            this.DescriptionNameText.Text = item.Description;
            this.BarcodeText.Text = item.Barcode;
        }

        public void OnClick(View v)
        {
            // Does nothing if BindItem has not yet supplied a callback.
            this.OnClicked?.Invoke();
        }
    }
}
