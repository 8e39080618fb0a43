/*
 * Edits a date property through an Android DatePickerDialog, opened by tapping a text field, plus
 * a clear button. _currentDateTime holds the date being shown. A click opens the dialog at that
 * date or at today, and a chosen date is written to MutableValueContainer, formatted into the
 * field and validated. The clear button empties both the container and the field. While the dialog
 * is open, the SheetItemLoader's IsDialogOpened flag is set, and it is reset when a date is chosen
 * or Cancel is pressed. Dispose detaches the two click handlers added in the constructor.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews
{
    public class DatetimeView : ValueContainerViewBase
    {
        /// <summary>
        /// The field's original background, restored by UpdateTextbox whenever validation passes.
        /// </summary>
        private readonly Drawable _defaultBackground;

        /// <summary>
        /// Null means no date. A click then opens the dialog at today's date.
        /// </summary>
        private DateTime? _currentDateTime;

        private EditText dateTimeValueView;
        private Button clearDatetimeButton;

        /// <summary>
        /// Fetched lazily the first time SetDialogOpened runs, then reused.
        /// </summary>
        private ObservationApiContext _observationApiContext;
        /// <summary>
        /// Set by the Cancel button. While it is true, DateSetCallback stores nothing.
        /// </summary>
        private bool _dateDialogCancelled;

        public DatetimeView(Context context, IPropertyViewModel property) : base(context, property)
        {
            var datetimeView = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyDatetimeView, this, true);
            dateTimeValueView = datetimeView.FindViewById<EditText>(Resource.Id.datetimeValue);
            dateTimeValueView.Click += _dateTimeValueView_Click;
            // Includes the property id, so each date field gets a distinct description.
            dateTimeValueView.ContentDescription = $"dateEditText-{Property.PropertyId}";

            _currentDateTime = null;

            _defaultBackground = datetimeView.FindViewById<EditText>(Resource.Id.datetimeValue).Background;

            InitializeButtons(datetimeView);

            MainView = datetimeView;
        }

        private void SetDialogOpened(bool isDialogOpened)
        {
            // Exceptions from reaching the context or the loader are swallowed, so opening and
            // closing the dialog never depend on this flag.
            try
            {
                if (_observationApiContext == null)
                {
                    _observationApiContext = GetObservationApiContext();
                }

                _observationApiContext.SheetItemLoader.IsDialogOpened = isDialogOpened;
            }
            catch
            {
                // ignored
            }
        }

        private void _dateTimeValueView_Click(object sender, EventArgs e)
        {
            SetDialogOpened(true);
            ExecuteHideKeyboardAction();

            if (_currentDateTime == null)
            {
                // Defaults to today. This assignment stays in place even if the dialog is then
                // cancelled.
                _currentDateTime = DateTime.Today;
            }

            var dateTimeValue = _currentDateTime.Value;

            // DatePickerDialog takes zero-based months, so March (Month 3) is passed as 2.
            var dateDialog = new DatePickerDialog(Context, DateSetCallback, dateTimeValue.Year, dateTimeValue.Month - 1, dateTimeValue.Day);
            // Not cancelable by back or outside touch, so the dialog closes only through its
            // buttons.
            dateDialog.SetCancelable(false);
            // Reset before each show, so a Cancel from an earlier dialog does not block this one.
            _dateDialogCancelled = false;
            // Replaces the negative button with a "Cancel" button that sets _dateDialogCancelled.
            dateDialog.SetButton2("Cancel", DateDialogCancelled);

            dateDialog.Show();
        }

        private void DateDialogCancelled(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            _dateDialogCancelled = true;
            SetDialogOpened(false);
        }

        private void DateSetCallback(object sender, DatePickerDialog.DateSetEventArgs dateSetEventArgs)
        {
            if (!_dateDialogCancelled)
            {
                SetDialogOpened(false);
                _currentDateTime = dateSetEventArgs.Date;
                // The value is stored before UpdateTextbox, so validation sees the new date.
                MutableValueContainer.UpdateCurrentValue(new ValueContainer { Datetime = _currentDateTime.Value });
                UpdateTextbox(_currentDateTime.Value);
                ExecuteOnValueContainerUpdated();
            }
        }

        private void InitializeButtons(View propertyDatetimeView)
        {
            clearDatetimeButton = propertyDatetimeView.FindViewById<Button>(Resource.Id.datetimeClear);
            clearDatetimeButton.Click += ClearDatetimeButtonOnClick;
        }

        protected override EditText GetEditText()
        {
            return null;
        }

        private void ClearDatetimeButtonOnClick(object sender, EventArgs eventArgs)
        {
            // The container is cleared first so that the validation in UpdateTextbox checks the
            // empty state.
            MutableValueContainer.ClearCurrentValue();
            UpdateTextbox(null);
            _currentDateTime = null;
            ExecuteOnValueContainerUpdated();
        }

        /// <summary>
        /// Copies the stored date into both the field and _currentDateTime, so the next dialog
        /// opens at that date.
        /// </summary>
        protected override void InitializeForValueContainerImpl()
        {
            if (HasCurrentValue)
            {
                var datetimeValue = GetCurrentValue(x => x.ToDatetimeValue());
                UpdateTextbox(datetimeValue.Datetime);
                _currentDateTime = datetimeValue.Datetime;
            }
            else
            {
                UpdateTextbox(null);
                _currentDateTime = null;
            }
        }

        public override View RequestsFocusInDialogView => null;

        /// <summary>
        /// Left empty because every date choice and clear is written immediately.
        /// </summary>
        protected override void UpdateValueContainerImpl()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (clearDatetimeButton != null)
                {
                    clearDatetimeButton.Click -= ClearDatetimeButtonOnClick;
                }

                if (dateTimeValueView != null)
                {
                    dateTimeValueView.Click -= _dateTimeValueView_Click;
                }
            }

            base.Dispose(disposing);
        }

        private void UpdateTextbox(DateTime? dateTime)
        {
            var editText = MainView.FindViewById<TextView>(Resource.Id.datetimeValue);

            // A null date leaves the field empty.
            editText.Text = dateTime != null ? dateTime.Value.ToLocaleFormattedDateString(true) : string.Empty;

            // Validates the formatted text shown in the field. Both branches show invalidMessage;
            // only a failure adds the error background and red text.
            if (!ValueContainerViewHelper.ValueContainerChanged(GetObservationApiContext(), MutableValueContainer, Property, editText.Text, out var invalidMessage))
            {
                editText.SetBackgroundDrawable(Resources.GetDrawable(Resource.Drawable.obsapi_edittext_error));
                MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText).SetTextColor(Resources.GetColor(Resource.Color.red));
                MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText).Text = invalidMessage;
            }
            else
            {
                editText.SetBackgroundDrawable(_defaultBackground);
                MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText).SetTextColor(Resources.GetColor(Resource.Color.lightblack));
                MainView.FindViewById<TextView>(Resource.Id.propertyNotificationText).Text = invalidMessage;
            }
        }
    }
}
