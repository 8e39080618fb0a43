/*
 * Shows the sheet wizard's date and name inputs and passes edits back to the hosting
 * AddSheetWizardActivity, which holds the sheet values and its presenter. Name edits go to the
 * activity on every text change. The date goes through a non-cancelable DatePickerDialog. Its
 * result is written to the activity and then read back from the presenter's MutableSheet to fill
 * the date box. A local broadcast of "addsheet.detailsfields.updated" is registered on resume and
 * unregistered on detach. It makes the fragment re-read the activity's DetailsFields and hide the
 * name row when no DisplayName field is listed.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using AndroidX.LocalBroadcastManager.Content;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard
{
    public class SheetDetailsFragment : AndroidX.Fragment.App.Fragment
    {
        private EditText _etxtSheeDate;
        private EditText _etxtSheetName;
        private LinearLayout _llSheetName;
        /// <summary>
        /// Set by the Cancel button and cleared before each dialog is shown; DateSetCallback
        /// ignores the picked date while it is true.
        /// </summary>
        private bool _dateDialogCancelled;
        private FieldsUpdateReceiver _fieldsReceiver;

        /// <summary>
        /// Null when the host is not an AddSheetWizardActivity; the hints below allow that, but the
        /// event handlers and UpdateDateEditText require it to be set.
        /// </summary>
        private AddSheetWizardActivity WizardActivity => Activity as AddSheetWizardActivity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SheetDetailsFragmentView, container, false);

            _etxtSheeDate = view.FindViewById<EditText>(Resource.Id.etxtSheeDate);
            _etxtSheetName = view.FindViewById<EditText>(Resource.Id.etxtSheetName);
            _llSheetName = view.FindViewById<LinearLayout>(Resource.Id.llSheetName);

            _etxtSheeDate.Hint = WizardActivity?.Presenter?.GetDateLabelText();
            _etxtSheetName.Hint = WizardActivity?.Presenter?.GetSheetNameLabelText();

            _etxtSheetName.TextChanged += EditTextSheetName_TextChanged;
            _etxtSheeDate.Click += EditTextSheeDate_Click;

            TextView txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            ObservationApiContext context = ObservationApiContextManager.Instance.GetDefaultContext();
            txtTitle.Text = context.Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " details";

            // Fills the date box from the presenter's current value, so a date already chosen
            // shows again when the view is recreated.
            UpdateDateEditText();

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // The null check stops repeated resumes from registering a second receiver; OnDetach
            // clears the field so a later attach registers again.
            if (_fieldsReceiver is null)
            {
                _fieldsReceiver = new FieldsUpdateReceiver(this);
                LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_fieldsReceiver, new IntentFilter("addsheet.detailsfields.updated"));
            }
            
            // The check reads DetailsFields, and DetailsFields is what gets applied.
            if (WizardActivity?.DetailsFields != null)
            {
                SetFields(WizardActivity.DetailsFields);
            }
        }

        private void EditTextSheetName_TextChanged(object sender, TextChangedEventArgs e)
        {
            WizardActivity.SetSheetName(_etxtSheetName.Text);
        }

        private void EditTextSheeDate_Click(object sender, EventArgs e)
        {
            // The picker opens on the sheet's current start date, or on today when none is set.
            DateTime? dateTime = WizardActivity.Presenter.MutableSheet.PropertyValueGroupStartDateTime;

            if (!dateTime.HasValue)
            {
                dateTime = DateTime.Today;
            }

            // Android's picker counts months from zero, so a date in March (Month 3) is passed as
            // 2.
            DatePickerDialog datePickerDlg = new DatePickerDialog(Context, DateSetCallback,
                dateTime.Value.Year,
                dateTime.Value.Month - 1,
                dateTime.Value.Day);

            datePickerDlg.SetCancelable(false);
            if (WizardActivity.Presenter.TrialExpirationDate.HasValue)
            {
                // MaxDate takes milliseconds since the Unix epoch; setting it stops the picker
                // from offering days after the trial expiration date.
                var maxDateMillis = new DateTimeOffset(WizardActivity.Presenter.TrialExpirationDate.Value).ToUnixTimeMilliseconds();

                datePickerDlg.DatePicker.MaxDate = maxDateMillis;
            }

            // Reset before each showing so a Cancel pressed in an earlier dialog does not block
            // the date picked in this one.
            _dateDialogCancelled = false;
            datePickerDlg.SetButton((int)DialogButtonType.Negative, "Cancel", DateDialogCancelled);
            datePickerDlg.Show();
        }


        private void DateSetCallback(object sender, DatePickerDialog.DateSetEventArgs dateSetEventArgs)
        {
            if (!_dateDialogCancelled)
            {
                DateTime date = dateSetEventArgs.Date;

                // The date is stored in the activity first; UpdateDateEditText then reads it back
                // through the presenter, so the box shows what the presenter holds.
                WizardActivity.SetSheetDate(date);
                UpdateDateEditText();
            }
        }

        public override void OnDetach()
        {
            // Unregistering here, paired with registration in OnResume, keeps the receiver from
            // calling into a fragment that has left its activity.
            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_fieldsReceiver);
            _fieldsReceiver = null;
            base.OnDetach();
        }

        private void DateDialogCancelled(object sender, DialogClickEventArgs dialogClickEventArgs)
        {
            _dateDialogCancelled = true;
        }

        private void UpdateDateEditText()
        {
            _etxtSheeDate.Text = WizardActivity.Presenter.MutableSheet.PropertyValueGroupStartDateTime.ToLocaleFormattedDateString();
        }

        public void SetFields(List<AddSheetField> fields)
        {
            // The name row is hidden when the list has no DisplayName entry, which includes an
            // empty list.
            if (!fields.Any(f => f.FieldType == AddSheetField.Type.DisplayName))
            {
                _llSheetName.Visibility = ViewStates.Gone;
            }
        }

        private void OnFieldsUpdated()
        {
            SetFields(WizardActivity.DetailsFields);
        }

        /// <summary>
        /// Forwards every matching local broadcast to the owning fragment and keeps a reference to
        /// it until OnDetach unregisters the receiver.
        /// </summary>
        private class FieldsUpdateReceiver : BroadcastReceiver
        {
            private SheetDetailsFragment _fragment;

            public FieldsUpdateReceiver(SheetDetailsFragment fragment)
            {
                _fragment = fragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _fragment.OnFieldsUpdated();
            }
        }
    }
}
