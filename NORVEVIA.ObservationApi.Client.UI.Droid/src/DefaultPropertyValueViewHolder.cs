using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    /// <summary>
    /// One label/value row (layout DefaultPropertyValueRecyclerViewItem). Subclasses bind other
    /// layouts, where the two text views may be missing; only BindViewHolder needs them.
    /// </summary>
    public class DefaultPropertyValueViewHolder : RecyclerView.ViewHolder
    {
        private readonly TextView _txtLabel;
        private readonly TextView _txtValue;

        public DefaultPropertyValueViewHolder(View itemView) : base(itemView)
        {
            _txtLabel = itemView.FindViewById<TextView>(Resource.Id.txtLabel);
            _txtValue = itemView.FindViewById<TextView>(Resource.Id.txtValue);
        }

        public void BindViewHolder(string label, string value)
        {
            _txtLabel.Text = label;
            _txtValue.Text = value;
        }
    }
}
