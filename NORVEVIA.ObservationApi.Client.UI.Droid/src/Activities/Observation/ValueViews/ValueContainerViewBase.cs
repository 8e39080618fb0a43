/*
 * Common base for per-property value views. It holds the property and the MutableValueContainer
 * being edited, and defines the lifecycle that subclasses fill in. InitializeForValueContainer
 * stores the container before calling InitializeForValueContainerImpl, so subclass code can read
 * it. UpdateValueContainer calls UpdateValueContainerImpl and then raises OnValueContainerUpdated
 * with the property id. Keyboard hiding and scanned values go through GetEditText, which returns
 * null in views without a text field.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
	using System;
	using System.Diagnostics;
	using Core;
	using Core.Interfaces;
	using Core.Logging;
	using Core.Models;
	using Core.Presenters;
	using Android.Content;
	using Android.Views;
	using Android.Widget;
	using Activities.Observation;
	using CustomViews;

	public abstract class ValueContainerViewBase : LinearLayout
	{
		protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		public interface ICallback
		{
			string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer);
		}

		// Mutable fields
		private IPropertyViewModel _property;
		private MutableValueContainer _mutableValueContainer;
		private ICallback _callback = null;

		public abstract View RequestsFocusInDialogView { get; }

		protected abstract void InitializeForValueContainerImpl();
		protected abstract void UpdateValueContainerImpl();
		protected abstract EditText GetEditText();

		// Protected Fields
		protected IPropertyViewModel Property => _property;
		protected MutableValueContainer MutableValueContainer => _mutableValueContainer;

		// Properties
		public View MainView { get; protected set; }
		public IObservationViewPagerCallback ViewPagerCallback { get; set; }		
		public EditTextHideKeyboardAction.HideKeyboardDelegate HideKeyboardAction { get; set; }

		public delegate void ValueContainerUpdatedDelegate(string propertyId);
		public ValueContainerUpdatedDelegate OnValueContainerUpdated { get; set; }

		public ICallback Callback
		{
			get { return this._callback; }
			set { _callback = value; }
		}

		protected ValueContainerViewBase(Context context, IPropertyViewModel property) : base(context)
		{
			this._property = property;
		}

		public void InitializeForValueContainer(MutableValueContainer mutableValueContainer)
		{
			Log.Debug(m => m("InitializeForPropertyValue - temp property value: {0}", mutableValueContainer));

			this._mutableValueContainer = mutableValueContainer;
			this.InitializeForValueContainerImpl();
		}

		public void UpdateValueContainer()
		{
			// Before a container is supplied, saving does nothing and raises no update
			// notification.
			if (this._mutableValueContainer == null)
			{
				return;
			}

			this.UpdateValueContainerImpl();
			this.ExecuteOnValueContainerUpdated();
		}

		protected ObservationApiContext GetObservationApiContext()
		{
			return ObservationApiContextManager.Instance.GetDefaultContext();
		}

		/// <summary>
		/// False before initialisation and when the container holds an empty value.
		/// </summary>
		protected bool HasCurrentValue => this._mutableValueContainer != null && !this._mutableValueContainer.ValueContainer.IsEmpty;

		/// <summary>
		/// Reads the container directly, so InitializeForValueContainer must already have run;
		/// DecimalView checks HasCurrentValue first.
		/// </summary>
		protected TValue GetCurrentValue<TValue>(Func<IValueContainer, TValue> func) where TValue : IValue
		{
			if (func == null)
			{
				throw new ArgumentNullException("func");
			}

			var current = this._mutableValueContainer.ValueContainer;
			return func(current);
		}

		public void TryHideKeyboard()
		{
			EditText editText = this.GetEditText();
			if (editText != null)
			{
				var imm = (Android.Views.InputMethods.InputMethodManager)Context.GetSystemService(Context.InputMethodService);
				imm.HideSoftInputFromWindow(editText.WindowToken, 0);
			}
		}

		protected bool ExecuteHideKeyboardAction()
		{
			// Reports false when no delegate is assigned.
			var result = this.HideKeyboardAction?.Invoke();
			return result ?? false;
		}

		protected void ExecuteOnValueContainerUpdated()
		{
			this.OnValueContainerUpdated?.Invoke(this.Property.PropertyId);
		}

		/// <summary>
		/// Assigning Text raises the field's TextChanged, so a DecimalView validates a scanned
		/// value just like a typed one. Views without an edit text ignore the value.
		/// </summary>
		public void SetScannedValue(string scannedValue)
		{
			var editText = this.GetEditText();
			if (editText != null)
			{
				editText.Text = scannedValue;
			}
		}
	}
}
