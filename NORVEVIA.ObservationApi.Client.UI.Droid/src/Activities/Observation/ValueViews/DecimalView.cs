/*
 * Shows one decimal property as an editable text field, validates the text on each change and
 * writes the parsed number back when editing ends. InitializeForValueContainerImpl fills the field
 * from the stored value using the device's decimal separator. After that, TextChanged runs the
 * shared validation helper and colours the field and the notification label. Losing focus or
 * pressing Done calls UpdateValueContainer, which parses the text and then updates or clears the
 * stored value. Both comma and period work as the separator on input.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
	using System.Globalization;
	using Android.Content;
	using Android.Graphics.Drawables;
	using Android.Views;
	using Android.Widget;
	using Core.Interfaces;
	using Core.Models;
	using CustomViews;

	public class DecimalView : ValueContainerViewBase
	{
		/// <summary>
		/// Background captured at construction, so it can be restored when validation passes after
		/// the error drawable was shown.
		/// </summary>
		private readonly Drawable _defaultBackground;

		// View elements
		private readonly EditTextHideKeyboardAction _editTextView;

		public DecimalView(Context context, IPropertyViewModel property) : base(context, property)
		{
			var view = LayoutInflater.From(this.Context).Inflate(Resource.Layout.PropertyDecimalView, this, true);

			_editTextView = view.FindViewById<EditTextHideKeyboardAction>(Resource.Id.propertyDecimal);
			_editTextView.FocusChange += this.OnEditTextViewFocusChange;
			_editTextView.TextChanged += this.OnEditTextViewTextChanged;
			_editTextView.Touch += this.editTextView_Touch;
			_editTextView.EditorAction += this.OnEditTextViewEditorAction;

			_editTextView.ContentDescription = string.Format("decimalEditText-{0}", property.PropertyId);

			_editTextView.OnHideKeyboardAction += () => this.ExecuteHideKeyboardAction();
			// Selecting all on focus means typing replaces the existing number instead of
			// appending to it.
			_editTextView.SetSelectAllOnFocus(true);

			_defaultBackground = _editTextView.Background;
			this.MainView = view;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _editTextView != null)
			{
				_editTextView.FocusChange -= this.OnEditTextViewFocusChange;
				_editTextView.TextChanged -= this.OnEditTextViewTextChanged;
				_editTextView.Touch -= this.editTextView_Touch;
				_editTextView.EditorAction -= this.OnEditTextViewEditorAction;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Tells the pager callback which field was tapped, then passes the event to the field's
		/// own touch handling so focus and cursor placement still happen.
		/// </summary>
		private void editTextView_Touch(object sender, View.TouchEventArgs e)
		{
			if (sender is EditText editText)
			{
				if (this.ViewPagerCallback != null)
				{
					this.ViewPagerCallback.EditTextFieldClicked(null, editText);
				}

				editText.OnTouchEvent(e.Event);
			}
		}

		private void OnEditTextViewEditorAction(object sender, TextView.EditorActionEventArgs e)
		{
			if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
			{
				this.UpdateValueContainer();
				this.ExecuteHideKeyboardAction();
				// Handled stays false so the platform's default Done handling still runs after the
				// value is saved.
				e.Handled = false;
			}
		}

		private void OnEditTextViewFocusChange(object sender, View.FocusChangeEventArgs e)
		{
			if (!e.HasFocus)
			{
				this.UpdateValueContainer();
			}
		}

		private void OnEditTextViewTextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			if (this.MainView==null)
			{
				throw new System.ApplicationException("MainView cannot be null");
			}

			var notificationLabel = this.MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText);
			var editText = sender as EditText;

			if (editText == null)
			{
				throw new System.ApplicationException("event sender is not an edit text control");
			}

			if (notificationLabel == null)
			{
				throw new System.ApplicationException("notificationTextView cannot be null");
			}

			var currentText = editText.Text;

			//Fix for decimals entered with comma instead of perioid
			if (currentText.Contains(","))
			{
				currentText = currentText.Replace(',', '.');    
			}

			// Until InitializeForValueContainer supplies a container there is nothing to validate
			// against, so only the null checks above run.
			if (this.MutableValueContainer == null)
			{
				return;
			}
			
			string errorMessage;
			// Validation only gives feedback. On failure the field gets the error background and
			// the label shows the message in red, but nothing is stored until UpdateValueContainer
			// runs.
			if (!Core.Views.ValueContainerViewHelper.ValueContainerChanged(this.GetObservationApiContext(), this.MutableValueContainer, this.Property, currentText, out errorMessage))
			{
				editText.SetBackgroundDrawable(this.Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
				notificationLabel.SetTextColor(this.Resources.GetColor(Resource.Color.red));
				notificationLabel.Text = errorMessage;
			}
			else
			{
				editText.SetBackgroundDrawable(_defaultBackground);
				notificationLabel.SetTextColor(this.Resources.GetColor(Resource.Color.lightblack));
				notificationLabel.Text = errorMessage;
			}
		}

		protected override EditText GetEditText()
		{
			return _editTextView;
		}

		protected override void InitializeForValueContainerImpl()
		{
			if (this.HasCurrentValue)
			{
				var decimalValue = this.GetCurrentValue(x => x.ToDecimalValue());
				// Formats with the invariant culture, then swaps the separator for comma cultures,
				// so a stored 3.5 shows as "3,5" on such devices. Setting Text raises TextChanged,
				// which validates the new text.
				this._editTextView.Text = System.Convert.ToString(decimalValue.Decimal, CultureInfo.InvariantCulture);
				if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
				{
					this._editTextView.Text = this._editTextView.Text.Replace('.', ',');
				}
			}
			else
			{
				this._editTextView.Text = string.Empty;
			}

			// Set text view hint text
			var hintText = Core.Views.ValueContainerViewHelper.GetConstraintsHintText(base.Property);
			// The layout's hint is replaced only when the helper returns constraint text.
			if (hintText != "")
			{
				this._editTextView.Hint = hintText;
			}
		}

		public override View RequestsFocusInDialogView => _editTextView;

		protected override void UpdateValueContainerImpl()
		{
			var editText = this.MainView.FindViewById<EditText>(Resource.Id.propertyDecimal);
			if (editText == null)
			{
				throw new System.ApplicationException("edit text control not found");
			}

			decimal newValue;
			// Commas become periods before invariant parsing, so "12,5" and "12.5" both store
			// 12.5. Text that does not parse, including empty text, empties the field and clears
			// the stored value.
			if (decimal.TryParse(editText.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out newValue))
			{
				var newValueContainer = new ValueContainer() { Decimal = newValue };
				this.MutableValueContainer.UpdateCurrentValue(newValueContainer);
			}
			else
			{
				editText.Text = string.Empty;
				this.MutableValueContainer.ClearCurrentValue();
			}
		}
	}
}
