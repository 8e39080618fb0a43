/*
 * Lists SheetPropertyView items, each with a show/hide switch, for the one PropertiesViewMode
 * fixed at construction. Rows are SelectablePropertyViewHolder instances that read and write that
 * mode's IsVisibleFor entry directly on the shared property objects. The bulk select and deselect
 * methods therefore change the same state the switches do, then rebind every row.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class RefinablePropertiesRecyclerAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Must not be null, because ItemCount reads its Length without a check.
        /// </summary>
        private SheetPropertyView[] _refinableProperties;
        private readonly PropertiesViewMode _mode;

        public RefinablePropertiesRecyclerAdapter(SheetPropertyView[] refinableProperties, PropertiesViewMode mode)
        {
            _refinableProperties = refinableProperties;
            _mode = mode;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var selectablePropertyViewHolder = holder as SelectablePropertyViewHolder;

            // Holders of any other type are left unbound.
            if (selectablePropertyViewHolder != null)
                selectablePropertyViewHolder.BindSelectableProperty(_refinableProperties[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var viewHolder = new SelectablePropertyViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RefineSelectablePropertyListItemView, parent, false), _mode);

            return viewHolder;
        }

        public override int ItemCount
        {
            get { return _refinableProperties.Length; }
        }

        public void SetProperties(SheetPropertyView[] refinableItemProperties)
        {
            _refinableProperties = refinableItemProperties;
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Hides every property for this adapter's mode only, leaving the entries for other modes
        /// as they were. It then rebinds all rows so each switch shows off.
        /// </summary>
        public void DeselectAllProperties()
        {
            foreach (var property in _refinableProperties)
            {
                property.IsVisibleFor[_mode] = false;
            }

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Counterpart of DeselectAllProperties: marks every property visible for this mode and
        /// rebinds all rows so each switch shows on.
        /// </summary>
        public void SelectAllProperties()
        {
            foreach (var property in _refinableProperties)
            {
                property.IsVisibleFor[_mode] = true;
            }

            NotifyDataSetChanged();
        }
    }
}
