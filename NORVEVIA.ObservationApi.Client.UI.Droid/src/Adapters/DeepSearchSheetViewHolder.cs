/*
 * Binds a sheet result into a list row with a title and a description line, and passes row taps to
 * a callback. The constructor finds both text views and makes the holder the row's click listener.
 * Rebinding through either BindItem overload then only swaps the texts and the callback.
 */
using Android.Views;
using Android.Widget;
using System;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class DeepSearchSheetViewHolder : DefaultPropertyValueViewHolder, View.IOnClickListener
    {
        public TextView DisplayNameText { get; private set; }

        public TextView DescriptionNameText { get; private set; }

        public Action OnClicked { get; private set; }

        public DeepSearchSheetViewHolder(View view) : base(view)
        {
            this.DisplayNameText = view.FindViewById<TextView>(Resource.Id.DisplayNameText);
            this.DescriptionNameText = view.FindViewById<TextView>(Resource.Id.DescriptionText);

            view.SetOnClickListener(this);
        }

        public void BindItem(string displayName, string sheetDescription, Action onClick)
        {
            this.OnClicked = onClick;

            this.DisplayNameText.Text = displayName;
            this.DescriptionNameText.Text = sheetDescription;
        }

        /// <summary>
        /// firstLine fills the title view and secondLine fills the description view, whatever their
        /// parameter order.
        /// </summary>
        public void BindItem(string secondLine, string sheetDescription, string firstLine, Action onClick)
        {
            this.OnClicked = onClick;

            this.DisplayNameText.Text = firstLine;
            this.DescriptionNameText.Text = secondLine;
        }

        public void OnClick(View v)
        {
            this.OnClicked?.Invoke();
        }
    }
}
