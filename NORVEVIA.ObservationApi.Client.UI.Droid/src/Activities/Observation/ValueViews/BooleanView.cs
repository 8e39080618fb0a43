/*
 * Presents a yes/no property value as a two-row list. Tapping a row selects that boolean, and
 * tapping the row that is already selected clears the value. The constructor inflates the shared
 * list layout, binds a BooleanArrayAdapter over a fixed Yes/No array and removes the search bar.
 * InitializeForValueContainerImpl copies the stored value into the adapter's selection. The click
 * handler writes the new value into MutableValueContainer, validates it, shows the result in the
 * notification text and then raises the update notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
    public class BooleanView : ValueContainerViewBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The order is fixed as Yes, then No. List positions from the click handler index straight
        /// into this array, so it must match the order the adapter shows.
        /// </summary>
        private readonly KeyValuePair<string, bool>[] _booleanItems;
        private readonly BooleanArrayAdapter _booleanArrayAdapter;

        private readonly ListView _listView;

        public BooleanView(Context context, IPropertyViewModel property) : base(context, property)
        {
            var booleanView = LayoutInflater.From(context).Inflate(Resource.Layout.PropertyListView, this, true);
            _booleanItems = new[]
            {
                new KeyValuePair<string, bool>("Yes", true),
                new KeyValuePair<string, bool>("No", false)
            };
            _booleanArrayAdapter = new BooleanArrayAdapter(Context, Resource.Layout.PropertyListItemView, _booleanItems);

            _listView = booleanView.FindViewById<ListView>(Resource.Id.itemList);
            _listView.Adapter = _booleanArrayAdapter;
            _listView.ItemClick += ListViewOnItemClick;

            var searchLayout = booleanView.FindViewById<LinearLayout>(Resource.Id.llSearch);
            var propertyListLayout = booleanView.FindViewById<LinearLayout>(Resource.Id.llPropertyListView);
            // The shared layout contains a search bar, which a two-row list does not need, so it
            // is removed from its parent.
            propertyListLayout.RemoveView(searchLayout);

            MainView = booleanView;
        }

        protected override void InitializeForValueContainerImpl()
        {
            if (HasCurrentValue)
            {
                var booleanValue = GetCurrentValue(x => x.ToBooleanValue());

                // Single finds exactly one pair, since the array holds one entry per bool value.
                // For example, a stored false matches the "No" pair, and IndexOf gives index 1.
                var container = _booleanItems.Single(x => x.Value == booleanValue.Boolean);
                _booleanArrayAdapter.SetSelectedIndex(Array.IndexOf(_booleanItems, container));
            }
            else
            {
                // -1 leaves no row highlighted when the property has no value.
                _booleanArrayAdapter.SetSelectedIndex(-1);
            }
        }

        /// <summary>
        /// There is no text field to focus when the view is shown in a dialog.
        /// </summary>
        public override View RequestsFocusInDialogView => null;

        /// <summary>
        /// Left empty because every tap already writes the value into MutableValueContainer.
        /// </summary>
        protected override void UpdateValueContainerImpl()
        {
        }

        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ExecuteHideKeyboardAction();

            var booleanValue = _booleanItems[e.Position].Value;
            // Stays empty when the tap clears the value, so validation then receives "" as the
            // entered text.
            var newBooleanValue = "";

            if (HasCurrentValue)
            {
                var currentValue = GetCurrentValue(x => x.ToBooleanValue());

                // Tapping the row that is already selected works as a toggle and removes the
                // value.
                if (currentValue.Boolean == booleanValue)
                {
                    MutableValueContainer.ClearCurrentValue();
                    _booleanArrayAdapter.SetSelectedIndex(-1);
                }
                else
                {
                    MutableValueContainer.UpdateCurrentValue(new ValueContainer { Boolean = booleanValue });
                    _booleanArrayAdapter.SetSelectedIndex(e.Position);
                    // The row's label, "Yes" or "No", is the text passed to validation.
                    newBooleanValue = _booleanItems[e.Position].Key;
                }
            }
            else
            {
                MutableValueContainer.UpdateCurrentValue(new ValueContainer { Boolean = booleanValue });
                _booleanArrayAdapter.SetSelectedIndex(e.Position);
                newBooleanValue = _booleanItems[e.Position].Key;
            }

            var notification = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);

            // Both branches show invalidMessage. Only a failed check adds the error background and
            // red text to the list.
            if (!ValueContainerViewHelper.ValueContainerChanged(GetObservationApiContext(), MutableValueContainer, Property, newBooleanValue, out var invalidMessage))
            {
                _listView.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notification.SetTextColor(Resources.GetColor(Resource.Color.red));
                notification.Text = invalidMessage;
            }
            else
            {
                _listView.SetBackgroundDrawable(null);
                notification.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notification.Text = invalidMessage;
            }

            // Raised after validation, whether or not the value passed.
            ExecuteOnValueContainerUpdated();
        }

        /// <summary>
        /// This view has no text entry field.
        /// </summary>
        protected override EditText GetEditText()
        {
            return null;
        }
    }
}
