/*
 * Shows a property's current value as non-editable text. It uses the callback's display formatting
 * when available, otherwise the value's own string, or a fixed message when there is no value. It
 * has no edit text, so keyboard hiding and scanned values do nothing here.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
	using Android.Content;
	using Android.Views;
	using Android.Widget;
	using Core.Interfaces;

	public class ReadOnlyView : ValueContainerViewBase
	{
		private readonly TextView _readOnlyTextView;

		public ReadOnlyView(Context context, IPropertyViewModel property) : base(context, property)
		{
			var view = LayoutInflater.From(this.Context).Inflate(Resource.Layout.ReadOnlyPropertyView, this, true);
			_readOnlyTextView = view.FindViewById<TextView>(Resource.Id.txtReadOnlyText);
			this.MainView = view;
		}

		public override View RequestsFocusInDialogView => null;

		protected override void InitializeForValueContainerImpl()
		{
			if (HasCurrentValue)
			{
				var valueContainer = this.MutableValueContainer.ValueContainer;
				// A missing callback and a null display value both fall back to ToValueString.
				var displayValue = this.Callback?.GetValueContainerDisplayValue(Property, valueContainer);
				_readOnlyTextView.Text = displayValue ?? valueContainer.ToValueString();
			}
			else
			{
				_readOnlyTextView.Text = "<Read only property has no value>";
			}
		}

		protected override void UpdateValueContainerImpl()
		{
			//Not used
		}

		protected override EditText GetEditText()
		{
			return null;
		}
	}
}
