using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Lists properties with the display text of their current value, in the row layout of
    /// PropertyRecyclerAdapter, and reports taps through PropertyClicked.
    /// </summary>
    public class MutableValueContainersRecyclerAdapter : RecyclerView.Adapter, View.IOnClickListener
    {
        private readonly IPropertyViewModel[] _properties;

        /// <summary>
        /// Properties without a value have no entry and show no value text.
        /// </summary>
        private Dictionary<string, string> _propertyIdValueDisplayNameMap;

        public delegate void PropertyClickedDelegate(IPropertyViewModel property);

        public event PropertyClickedDelegate PropertyClicked;

        public MutableValueContainersRecyclerAdapter(IPropertyViewModel[] properties, Dictionary<string, string> propertyIdValueDisplayNameMap)
        {
            _properties = properties;
            _propertyIdValueDisplayNameMap = propertyIdValueDisplayNameMap;
        }

        public override int ItemCount => _properties.Length;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context)
                .Inflate(Resource.Layout.OberservationPropertiesListItemView, parent, false);
            var viewHolder = new PropertyViewHolder(itemView);
            itemView.SetOnClickListener(this);
            itemView.Tag = viewHolder;
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (PropertyViewHolder)holder;
            var property = _properties[position];

            viewHolder.ItemPosition = position;
            viewHolder.PropertyNameTextView.Text = property.Name;
            _propertyIdValueDisplayNameMap.TryGetValue(property.PropertyId, out var valueDisplayName);
            viewHolder.PropertyValueTextView.Text = valueDisplayName;
            viewHolder.PropertyValueTextView.Visibility = string.IsNullOrEmpty(valueDisplayName) ? ViewStates.Gone : ViewStates.Visible;
            // These rows know nothing of photos, so the photo marker of the shared layout is hidden.
            viewHolder.PhotoIndicatorImageView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Only stores the map; the caller redraws with NotifyDataSetChanged.
        /// </summary>
        public void UpdateValueContainerDisplayNames(Dictionary<string, string> propertyIdValueDisplayNameMap)
        {
            _propertyIdValueDisplayNameMap = propertyIdValueDisplayNameMap;
        }

        public void OnClick(View v)
        {
            if (v.Tag is PropertyViewHolder viewHolder)
            {
                PropertyClicked?.Invoke(_properties[viewHolder.ItemPosition]);
            }
        }
    }
}
