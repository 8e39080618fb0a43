/*
 * Shows one row of the refine list: a property name, a switch that shows or hides the property for
 * one PropertiesViewMode, and a separator line. The switch writes its state into the bound
 * SheetPropertyView's IsVisibleFor entry for that mode. Tapping anywhere on the row flips the
 * switch, which reaches the model through the same checked-change path.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class SelectablePropertyViewHolder : RecyclerView.ViewHolder, CompoundButton.IOnCheckedChangeListener, View.IOnClickListener
    {
        private readonly PropertiesViewMode _mode;
        private readonly TextView _txtPropertyname;
        private readonly Switch _switchPropertyShowHide;
        private SheetPropertyView _refinableProperty;
        private readonly LinearLayout _lastItemPropertyLine;

        public SelectablePropertyViewHolder(View itemView, PropertiesViewMode mode) : base(itemView)
        {
            _mode = mode;
            _txtPropertyname = itemView.FindViewById<TextView>(Resource.Id.txtSelectablePropertyName);
            _switchPropertyShowHide = itemView.FindViewById<Switch>(Resource.Id.switchShowHide);
            _switchPropertyShowHide.SetOnCheckedChangeListener(this);
            _lastItemPropertyLine = itemView.FindViewById<LinearLayout>(Resource.Id.lastItemPropertyLine);
            itemView.SetOnClickListener(this);
        }

        public void BindSelectableProperty(SheetPropertyView selectableProperty)
        {
            if (selectableProperty == null)
                throw new ApplicationException("SelectablePropertyViewHolder.BindSelectableProperty - selectableProperty.Property cannot be null");
            
            // Assigned before the switch is set below, because setting Checked fires
            // OnCheckedChanged. With this property already bound, the values match and nothing is
            // written. In the other order, this recycled holder would copy the new state onto the
            // property it showed before.
            _refinableProperty = selectableProperty;

            _txtPropertyname.Text = selectableProperty.Name;
            _switchPropertyShowHide.Checked = selectableProperty.IsVisibleFor[_mode];

            // The last-item line is drawn only in Overview mode, which lists item and subitem
            // properties together.
            var showLastItemPropertyLine = ((_mode == PropertiesViewMode.Overview) && selectableProperty.IsLastItemProperty);

            _lastItemPropertyLine.Visibility = showLastItemPropertyLine ? ViewStates.Visible : ViewStates.Gone;

        }

        /// <summary>
        /// Writes only when the switch differs from the model, so the Checked assignment in
        /// BindSelectableProperty writes nothing. Before the first bind, _refinableProperty is null
        /// and the change is ignored.
        /// </summary>
        public void OnCheckedChanged(CompoundButton buttonView, bool isChecked)
        {
            if ((_refinableProperty != null) && isChecked != _refinableProperty.IsVisibleFor[_mode])
            {
                _refinableProperty.IsVisibleFor[_mode] = isChecked;
            }           
        }

        /// <summary>
        /// Flips the switch rather than the model; the resulting OnCheckedChanged call stores the
        /// new value.
        /// </summary>
        public void OnClick(View v)
        {
            _switchPropertyShowHide.Checked = !_switchPropertyShowHide.Checked;
        }
    }
}
