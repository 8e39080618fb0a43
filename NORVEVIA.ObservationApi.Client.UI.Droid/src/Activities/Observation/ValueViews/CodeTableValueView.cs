/*
 * Lets the user pick one entry of a code table from a list, optionally filtered by a search field.
 * The entries come from the property's CodeTableValueConstraints and are loaded once in the
 * constructor. When there are more entries than the ShowCodetableFilter setting, the search field
 * and clear button are wired up; otherwise the search bar is removed. Selection toggles: tapping a
 * new entry stores its CodeTableValueId in MutableValueContainer, and tapping the stored one
 * clears it. Each tap is validated, shown in the notification text and followed by
 * ExecuteOnValueContainerUpdated. The adapter is read back from the list view each time rather
 * than kept in a field.
 */
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using System;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
    public class CodeTableValueView : ValueContainerViewBase
    {
        /// <summary>
        /// Only assigned when the search bar is shown. It stays null otherwise, which ClearSearch
        /// checks for.
        /// </summary>
        private readonly EditTextHideKeyboardAction _searchEditText;

        public CodeTableValueView(Context context, IPropertyViewModel property) : base(context, property)
        {
            var mainView = LayoutInflater.From(context).Inflate(Resource.Layout.PropertyListView, this, true);

            // GetCodeTableValues throws ApplicationException when the property's constraints are
            // missing or of another type, so construction fails in that case.
            var codeTableValues = GetCodeTableValues().ToList();

            var itemList = mainView.FindViewById<ListView>(Resource.Id.itemList);
            itemList.Adapter = new CodeTableArrayAdapter(Context, Resource.Layout.PropertyListItemView, codeTableValues, this);
            itemList.ItemClick += ListViewOnItemClick;

            // For example, with the setting at 10, a table of 11 values shows the search bar and a
            // table of 10 does not.
            var isSearchFilterVisible = codeTableValues.Count > GetObservationApiContext().Settings.ShowCodetableFilter;

            if (isSearchFilterVisible)
            {
                _searchEditText = mainView.FindViewById<EditTextHideKeyboardAction>(Resource.Id.etxtSearch);
                _searchEditText.TextChanged += SearchEditTextOnTextChanged;
                _searchEditText.Touch += SearchEditTextOnTouch;
                // Passes the result of ExecuteHideKeyboardAction back to the edit text.
                _searchEditText.OnHideKeyboardAction += () =>
                    {
                        return ExecuteHideKeyboardAction();
                    };
                _searchEditText.EditorAction += SearchEditTextOnEditorAction;

                var btnSearchClear = mainView.FindViewById<Button>(Resource.Id.btnSearchClear);
                btnSearchClear.Click += ClearSearchButtonOnClick;
            }
            else
            {
                var searchLayout = mainView.FindViewById<LinearLayout>(Resource.Id.llSearch);
                var propertyListLayout = mainView.FindViewById<LinearLayout>(Resource.Id.llPropertyListView);
                propertyListLayout.RemoveView(searchLayout);
            }

            MainView = mainView;
        }

        protected override void InitializeForValueContainerImpl()
        {
            var adapter = GetCodeTableArrayAdapter();

            if (HasCurrentValue)
            {
                var currentValue = GetCurrentValue(x => x.ToCodeTableValueValue());
                // Selection is set by the stored CodeTableValueId rather than by row position,
                // because the value container only holds the id.
                adapter.SetSelectedIndexForCodeTableValueId(currentValue.CodeTableValueId);
            }
            else
            {
                adapter.ClearSelectedIndex();
            }

            // After the selection is restored, the list scrolls so the selected entry comes into
            // view.
            EnsureSelectedValueIsOnScreen();
        }

        internal void EnsureSelectedValueIsOnScreen()
        {
            var list = MainView.FindViewById<ListView>(Resource.Id.itemList);

            // Returns quietly when the list has no code table adapter, unlike
            // GetCodeTableArrayAdapter, which throws.
            if (!(list.Adapter is CodeTableArrayAdapter adapter)) // Also covers the null check.
            {
                return;
            }

            var index = 0;
            if (HasCurrentValue)
            {
                var currentValue = GetCurrentValue(x => x.ToCodeTableValueValue());
                // A negative index from the lookup is clamped to 0, so the list scrolls to its
                // top. With no current value, index also stays 0.
                index = Math.Max(adapter.FindIndexForCodeTableValueId(currentValue.CodeTableValueId), 0);
            }

            list.SmoothScrollToPosition(index);
        }

        /// <summary>
        /// Fetches the adapter set in the constructor and throws ApplicationException when the list
        /// no longer holds a CodeTableArrayAdapter.
        /// </summary>
        private CodeTableArrayAdapter GetCodeTableArrayAdapter()
        {
            if (!(MainView.FindViewById<ListView>(Resource.Id.itemList).Adapter is CodeTableArrayAdapter adapter))
            {
                throw new ApplicationException("code table adapter not set");
            }

            return adapter;
        }

        public override View RequestsFocusInDialogView => null;

        protected override void UpdateValueContainerImpl()
        {
        }

        protected override EditText GetEditText()
        {
            return null;
        }

        /// <summary>
        /// Requires the property's constraints to be non-null and of type
        /// CodeTableValueConstraints, throwing ApplicationException otherwise. It then asks the
        /// helper for the values of that constraint's CodeTableId.
        /// </summary>
        private CodeTableValue[] GetCodeTableValues()
        {
            var propertyViewModel = Property;

            if (propertyViewModel.Constraints == null)
            {
                throw new ApplicationException($"constraint not found for CodeTableValue [property: '{Property.PropertyId}']");
            }

            if (!(propertyViewModel.Constraints is CodeTableValueConstraints codeTableValueConstraint))
            {
                throw new ApplicationException($"invalid contraint type found for CodeTableValue: '{(propertyViewModel.Constraints).GetType()}'");
            }

            return ValueContainerViewHelper.GetCodeTableValues(GetObservationApiContext(), codeTableValueConstraint.CodeTableId);
        }

        private void ListViewOnItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ExecuteHideKeyboardAction();

            var adapter = GetCodeTableArrayAdapter();
            // The clicked position is resolved through the adapter, so it refers to whatever
            // entries the adapter currently lists, including after filtering.
            var selectedCodeTableValueId = adapter.GetCodeTableValueAtPosition(e.Position).CodeTableValueId;

            // Stays empty when the tap clears the value, so validation then receives "".
            var newCodeTableValueId = "";

            if (HasCurrentValue)
            {
                var currentValue = GetCurrentValue(x => x.ToCodeTableValueValue());

                // Tapping the entry that is already stored toggles the value off.
                if (currentValue.CodeTableValueId == selectedCodeTableValueId)
                {
                    MutableValueContainer.ClearCurrentValue();
                    adapter.ClearSelectedIndex();
                }
                else
                {
                    MutableValueContainer.UpdateCurrentValue(new ValueContainer { CodeTableValueId = selectedCodeTableValueId });
                    adapter.SetSelectedIndexForCodeTableValueId(selectedCodeTableValueId);
                    // Reads the id at the clicked position again, which equals
                    // selectedCodeTableValueId. That id is the text handed to validation.
                    newCodeTableValueId = adapter.GetCodeTableValueAtPosition(e.Position).CodeTableValueId;
                }
            }
            else
            {
                MutableValueContainer.UpdateCurrentValue(new ValueContainer { CodeTableValueId = selectedCodeTableValueId });
                adapter.SetSelectedIndexForCodeTableValueId(selectedCodeTableValueId);
                newCodeTableValueId = adapter.GetCodeTableValueAtPosition(e.Position).CodeTableValueId;
            }

            var notificationTextView = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            var mainList = MainView.FindViewById<ListView>(Resource.Id.itemList);

            // Validation runs after the container is updated. Both branches show invalidMessage; a
            // failure also gives the list the error background and red text.
            if (!ValueContainerViewHelper.ValueContainerChanged(GetObservationApiContext(), MutableValueContainer, Property, newCodeTableValueId, out var invalidMessage))
            {
                mainList.SetBackgroundDrawable(AndroidX.Core.Content.ContextCompat.GetDrawable(Context, Resource.Drawable.obsapi_edittext_error));
                notificationTextView.SetTextColor(new global::Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Context, Resource.Color.red)));
                notificationTextView.Text = invalidMessage;
            }
            else
            {
                mainList.SetBackgroundDrawable(null);
                notificationTextView.SetTextColor(new global::Android.Graphics.Color(AndroidX.Core.Content.ContextCompat.GetColor(Context, Resource.Color.lightblack)));
                notificationTextView.Text = invalidMessage;
            }

            ExecuteOnValueContainerUpdated();
        }

        private void SearchEditTextOnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Each text change re-runs the adapter's filter with the whole current search text.
            GetCodeTableArrayAdapter().Filter.InvokeFilter(_searchEditText.Text);
        }

        private void SearchEditTextOnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Only the IME search action is handled; other editor actions keep their default
            // handling.
            if (e.ActionId == ImeAction.Search)
            {
                ExecuteHideKeyboardAction();

                // Don't consume the action, the IME will hide.
                e.Handled = false;
            }
        }

        private void ClearSearchButtonOnClick(object sender, EventArgs eventArgs)
        {
            ClearSearch();
        }

        private void ClearSearch()
        {
            // Null when the constructor removed the search bar, so there is nothing to clear.
            if (_searchEditText == null)
            {
                return;
            }

            // Setting the text to "" raises TextChanged, which re-runs the filter with empty text.
            _searchEditText.Text = "";
            ExecuteHideKeyboardAction();
        }

        private void SearchEditTextOnTouch(object sender, View.TouchEventArgs e)
        {
            // Ignores touch events whose sender is not an EditText.
            if (!(sender is EditText editText))
            {
                return;
            }

            if (ViewPagerCallback != null)
            {
                // Reports the tapped field to the pager callback when one is set.
                ViewPagerCallback.EditTextFieldClicked(null, editText);
            }

            // Forwards the touch to the edit text so its own touch handling still runs.
            editText.OnTouchEvent(e.Event);
        }
    }
}
