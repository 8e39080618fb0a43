/*
 * Edits a string property value in a single text field. The constructor inflates the layout, wires
 * the field's events and saves its default background so the look can be restored after an error.
 * Each text change is validated through ValueContainerViewHelper.ValueContainerChanged, which
 * switches between an error background with a red message and the default background with a
 * neutral one. The value is committed through UpdateValueContainer when the field loses focus or
 * Done is pressed. UpdateValueContainerImpl trims the text and stores it, or clears the value when
 * the field is empty. Dispose detaches the event handlers that were attached in the constructor.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using System;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
    public class StringView : ValueContainerViewBase
    {
        /// <summary>
        /// Captured before any error drawable is applied, so valid input can bring back the
        /// original background.
        /// </summary>
        private Drawable _defaultBackground;
        private EditTextHideKeyboardAction _editTextView;

        public StringView(Context context, IPropertyViewModel property) : base(context, property)
        {
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyStringView, this, true);
            _editTextView = view.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyString);
            _editTextView.SetRawInputType(InputTypes.ClassText);
            _editTextView.FocusChange += OnEditTextViewFocusChange;
            _editTextView.TextChanged += OnEditTextViewTextChanged;
            _editTextView.Touch += editTextView_Touch;
            _editTextView.EditorAction += OnEditTextViewEditorAction;
            // Forwards the field's hide-keyboard request to the base class and returns its result.
            _editTextView.OnHideKeyboardAction += () => { return ExecuteHideKeyboardAction(); };
            _editTextView.ContentDescription = $"stringEditText-{property.PropertyId}";
            // Selecting everything on focus makes typing replace the existing value instead of
            // appending to it.
            _editTextView.SetSelectAllOnFocus(true);

            _defaultBackground = _editTextView.Background;
            MainView = view;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _editTextView != null)
            {
                _editTextView.FocusChange -= OnEditTextViewFocusChange;
                _editTextView.TextChanged -= OnEditTextViewTextChanged;
                _editTextView.Touch -= editTextView_Touch;
                _editTextView.EditorAction -= OnEditTextViewEditorAction;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The view pager callback is told which field was tapped. The event is then passed to
        /// OnTouchEvent so the field still gets its normal focus and cursor handling despite the
        /// Touch subscription.
        /// </summary>
        private void editTextView_Touch(object sender, View.TouchEventArgs e)
        {
            var editText = sender as EditText;

            if (editText != null)
            {
                if (ViewPagerCallback != null)
                {
                    ViewPagerCallback.EditTextFieldClicked(null, editText);
                }
                editText.OnTouchEvent(e.Event);
            }
        }

        private void OnEditTextViewEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                UpdateValueContainer();
                ExecuteHideKeyboardAction();
                // Leaving Handled false lets the default Done processing run after the value has
                // been committed.
                e.Handled = false;
            }
        }

        private void OnEditTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Only losing focus commits the value; gaining focus changes nothing.
            if (e.HasFocus) return;

            UpdateValueContainer();
        }

        private void OnEditTextViewTextChanged(object sender, TextChangedEventArgs e)
        {
            var editText = sender as EditText;

            if (MainView == null)
            {
                throw new ApplicationException("MainView cannot be null");
            }

            string invalidMessage;
            var notificationTextView = MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
            if (editText == null)
            {
                throw new ApplicationException("event sender is not an edit text control");
            }
            if (notificationTextView == null)
            {
                throw new ApplicationException("notificationTextView cannot be null");
            }
            // Text changes are not validated before a value container has been assigned.
            if (MutableValueContainer == null) return;

            // The helper's message is written in both branches, so valid input also replaces an
            // earlier error text.
            if (!ValueContainerViewHelper.ValueContainerChanged(GetObservationApiContext(), MutableValueContainer, Property, 
                editText.Text,
                out invalidMessage))
            {
                editText.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.red));
                notificationTextView.Text = invalidMessage;
            }
            else
            {
                editText.SetBackgroundDrawable(_defaultBackground);
                notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                notificationTextView.Text = invalidMessage;
            }
        }

        protected override EditText GetEditText()
        {
            return _editTextView;
        }

        protected override void InitializeForValueContainerImpl()
        {
            if (HasCurrentValue)
            {
                var existingValue = this.GetCurrentValue(x => x.ToStringValue());
                // Leading and trailing spaces are dropped on load; a null string leaves the field
                // text null.
                _editTextView.Text = existingValue.String?.Trim();
            }
            else
            {
                _editTextView.Text = string.Empty;
            }
        }

        public override View RequestsFocusInDialogView => _editTextView;

        protected override void UpdateValueContainerImpl()
        {
            var editText = MainView.FindViewById<EditText>(Resource.Id.propertyString);
            if (editText == null)
            {
                throw new ApplicationException("event sender is not an edit text control");
            }
            // An empty field clears the value instead of storing an empty string. Whitespace
            // passes this check: "   " is trimmed to "" and stored, while " abc " becomes "abc".
            if (!string.IsNullOrEmpty(editText.Text))
            {
                // Writing the trimmed text back into the field raises TextChanged again, so the
                // trimmed value is validated as well.
                var trimmedText = editText.Text = editText.Text?.Trim();
                MutableValueContainer.UpdateCurrentValue(new ValueContainer { String = trimmedText });
            }
            else
            {
                MutableValueContainer.ClearCurrentValue();
            }
        }
    }
}
