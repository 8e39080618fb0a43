/*
 * Edits an integer property in a text field. The text is committed to MutableValueContainer when
 * focus leaves the field or the Done action is pressed. Every text change is validated through
 * ValueContainerViewHelper, which switches the field to an error background with red notification
 * text, or back to the defaults. Committing parses the text and clears both the field and the
 * value when the text is not a valid int. InitializeForValueContainerImpl writes the stored value
 * and an optional constraint hint into the field. Dispose detaches the four event handlers
 * attached in the constructor.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
    public class IntegerView : ValueContainerViewBase
    {
        /// <summary>
        /// The field's background at construction, restored by ValidateNewValue whenever validation
        /// passes.
        /// </summary>
        private readonly Drawable _defaultBackground;

        private readonly EditTextHideKeyboardAction _editTextView;
        private readonly TextView _notificationTextView;

        public IntegerView(Context context, IPropertyViewModel property) : base(context, property)
        {
            Log.Debug(m => m("IntegerView ctor: {0}", Handle));

            var integerView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyIntegerView, this, true);
            _editTextView = integerView.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyInteger);
            _editTextView.FocusChange += OnEditTextViewFocusChange;
            _editTextView.TextChanged += OnEditTextViewTextChanged;
            _editTextView.Touch += editTextView_Touch;
            _editTextView.EditorAction += OnEditTextViewEditorAction;
            // Passes the result of ExecuteHideKeyboardAction back to the edit text.
            _editTextView.OnHideKeyboardAction += () => ExecuteHideKeyboardAction();

            _editTextView.ContentDescription = $"integerEditText-{property.PropertyId}";
            // Focusing the field selects its whole content, so typing replaces the number rather
            // than appending to it.
            _editTextView.SetSelectAllOnFocus(true);

            _notificationTextView = integerView.FindViewById<TextView>(Resource.Id.propertyNotificationText);

            _defaultBackground = _editTextView.Background;

            MainView = integerView;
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

        private void editTextView_Touch(object sender, View.TouchEventArgs e)
        {
            // Touches from anything but an EditText are ignored.
            var editText = sender as EditText;
            if (editText == null)
            {
                return;
            }

            if (ViewPagerCallback != null)
            {
                // Reports the tapped field to the pager callback when one is set.
                ViewPagerCallback.EditTextFieldClicked(null, editText);
            }

            // Forwards the touch so the edit text's own touch handling still runs.
            editText.OnTouchEvent(e.Event);
        }

        private void OnEditTextViewEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (e.ActionId == ImeAction.Done)
            {
                // Done commits the typed value before the keyboard is hidden.
                UpdateValueContainer();
                ExecuteHideKeyboardAction();

                // Don't consume the action, the IME will hide.
                e.Handled = false;
            }
        }

        private void OnEditTextViewFocusChange(object sender, FocusChangeEventArgs e)
        {
            // Gaining focus does nothing; only losing focus commits the value.
            if (e.HasFocus)
            {
                return;
            }

            UpdateValueContainer();
        }

        private void OnEditTextViewTextChanged(object sender, TextChangedEventArgs e)
        {
            // The three checks throw ApplicationException when the view's parts are not wired as
            // the constructor sets them up.
            if (MainView == null)
            {
                throw new ApplicationException("MainView cannot be null");
            }

            // Check binding.
            if (!(sender is EditText))
            {
                throw new ApplicationException("event sender is not an edit text control");
            }

            if (_notificationTextView == null)
            {
                throw new ApplicationException("notificationTextView cannot be null");
            }

            if (MutableValueContainer == null)
            {
                // Can happen when control is reinitialized and event is triggered as a result of setting the Text in InitializePropertyValue.
                return;
            }

            // Only validates and updates the display; the value is committed later, on focus loss
            // or Done.
            ValidateNewValue();
        }

        private void ValidateNewValue()
        {
            // Validates the raw text as typed. Both branches show invalidMessage; only a failure
            // adds the error background and red text.
            if (!ValueContainerViewHelper.ValueContainerChanged(GetObservationApiContext(), MutableValueContainer, Property, _editTextView.Text, out var invalidMessage))
            {
                _editTextView.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                _notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.red));
                _notificationTextView.Text = invalidMessage;
            }
            else
            {
                _editTextView.SetBackgroundDrawable(_defaultBackground);
                _notificationTextView.SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                _notificationTextView.Text = invalidMessage;
            }
        }

        protected override EditText GetEditText()
        {
            return _editTextView;
        }

        protected override void InitializeForValueContainerImpl()
        {
            Log.Debug(m => m("InitializePropertyValue: {0}", Handle));

            // Logs a warning and leaves the field untouched when MainView is not set yet.
            if (MainView == null)
            {
                Log.Warn(m => m("MainView not set: {0}", Handle));
                return;
            }

            var propertyInteger = MainView.FindViewById<EditText>(Resource.Id.propertyInteger);

            if (HasCurrentValue)
            {
                var integerValue = GetCurrentValue(x => x.ToIntegerValue());
                // The stored integer is written as plain text, for example 42 becomes "42".
                propertyInteger.Text = Convert.ToString(integerValue.Integer);
            }
            else
            {
                propertyInteger.Text = string.Empty;
            }

            var extraHint = ValueContainerViewHelper.GetConstraintsHintText(Property);

            // The hint is replaced only when the helper returns a non-empty constraint text.
            if (extraHint != "")
            {
                propertyInteger.Hint = extraHint;
            }
        }

        /// <summary>
        /// The edit text receives focus when the view is shown in a dialog.
        /// </summary>
        public override View RequestsFocusInDialogView => _editTextView;

        protected override void UpdateValueContainerImpl()
        {
            var propertyInteger = MainView.FindViewById<EditText>(Resource.Id.propertyInteger);

            if (propertyInteger == null)
            {
                throw new ApplicationException("edit text control not found");
            }

            // For example, "12" stores 12, while "", "abc", "1.5" or a number beyond the int range
            // fails to parse. On failure the field is emptied and the stored value is cleared.
            if (int.TryParse(propertyInteger.Text, out var intValue))
            {
                MutableValueContainer.UpdateCurrentValue(new ValueContainer { Integer = intValue });
            }
            else
            {
                // Emptying the text raises TextChanged, which validates the empty field.
                propertyInteger.Text = string.Empty;
                MutableValueContainer.ClearCurrentValue();
            }
        }
    }
}
