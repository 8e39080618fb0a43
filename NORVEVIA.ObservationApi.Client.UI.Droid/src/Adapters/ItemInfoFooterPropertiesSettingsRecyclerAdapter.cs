/*
 * Lets the user choose which sheet properties appear in the item info footer. The adapter keeps
 * the chosen ids in a set seeded from the caller's array. Each row holder writes its switch
 * changes back into that set through SetSelected. The caller reads the result through
 * SelectedPropertyIds, ordered like the property list. Holders reach the set directly through
 * their adapter reference, so all rows share one selection state.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// Lists properties with a switch each, in the row layout of RefinablePropertiesRecyclerAdapter;
    /// a switched-on property is shown in the item info footer.
    /// </summary>
    public class ItemInfoFooterPropertiesSettingsRecyclerAdapter : RecyclerView.Adapter
    {
        private readonly List<SheetPropertyView> _properties;
        /// <summary>
        /// A set, so duplicate ids in the seed array collapse to one entry. Ids that match no
        /// property in the list stay in the set but are never returned by SelectedPropertyIds,
        /// which walks the property list.
        /// </summary>
        private readonly HashSet<string> _selectedPropertyIds;

        public ItemInfoFooterPropertiesSettingsRecyclerAdapter(List<SheetPropertyView> properties, string[] selectedPropertyIds)
        {
            _properties = properties;
            _selectedPropertyIds = new HashSet<string>(selectedPropertyIds);
        }

        /// <summary>
        /// Selected ids in the order of the property list, whatever order they were switched on.
        /// </summary>
        public List<string> SelectedPropertyIds => _properties
            .Select(p => p.PropertyId)
            .Where(id => _selectedPropertyIds.Contains(id))
            .ToList();

        public override int ItemCount => _properties.Count;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.RefineSelectablePropertyListItemView, parent, false);
            return new FooterPropertyViewHolder(itemView, this);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            ((FooterPropertyViewHolder)holder).Bind(_properties[position]);
        }

        /// <summary>
        /// Adding an id that is already present, or removing one that is absent, changes nothing,
        /// so repeated events with the same state leave the set as it was.
        /// </summary>
        private void SetSelected(string propertyId, bool selected)
        {
            if (selected)
            {
                _selectedPropertyIds.Add(propertyId);
            }
            else
            {
                _selectedPropertyIds.Remove(propertyId);
            }
        }

        private class FooterPropertyViewHolder : RecyclerView.ViewHolder, CompoundButton.IOnCheckedChangeListener, View.IOnClickListener
        {
            private readonly ItemInfoFooterPropertiesSettingsRecyclerAdapter _adapter;
            private readonly TextView _txtPropertyName;
            private readonly Switch _switchShowHide;
            /// <summary>
            /// Null while Bind runs; OnCheckedChanged treats a null here as a change made by
            /// binding, not by the user, and ignores it.
            /// </summary>
            private SheetPropertyView _property;

            public FooterPropertyViewHolder(View itemView, ItemInfoFooterPropertiesSettingsRecyclerAdapter adapter) : base(itemView)
            {
                _adapter = adapter;
                _txtPropertyName = itemView.FindViewById<TextView>(Resource.Id.txtSelectablePropertyName);
                _switchShowHide = itemView.FindViewById<Switch>(Resource.Id.switchShowHide);
                _switchShowHide.SetOnCheckedChangeListener(this);
                // The last-item line of the shared row layout is hidden for every row of this
                // list.
                itemView.FindViewById<LinearLayout>(Resource.Id.lastItemPropertyLine).Visibility = ViewStates.Gone;
                // A tap anywhere on the row toggles the switch, not only a tap on the switch
                // itself.
                itemView.SetOnClickListener(this);
            }

            public void Bind(SheetPropertyView property)
            {
                // Cleared first so the change listener, fired by setting Checked, does not write
                // the recycled row's state to the new property.
                _property = null;
                _txtPropertyName.Text = property.Name;
                // The state is read from the shared set, so a row scrolled away and back shows the
                // current selection rather than what its recycled switch last held.
                _switchShowHide.Checked = _adapter._selectedPropertyIds.Contains(property.PropertyId);
                _property = property;
            }

            public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
            {
                if (_property != null)
                {
                    _adapter.SetSelected(_property.PropertyId, isChecked);
                }
            }

            public void OnClick(View v)
            {
                // Flips the switch, which runs OnCheckedChanged.
                _switchShowHide.Checked = !_switchShowHide.Checked;
            }
        }
    }
}
