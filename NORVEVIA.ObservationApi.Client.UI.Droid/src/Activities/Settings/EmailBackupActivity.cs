using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings
{
    /// <summary>
    /// E-mails a password-protected zip to support: the database backup or, with the event log
    /// extra set, the event log. Both presenters share this screen; they differ only in what they
    /// zip and in their texts.
    /// </summary>
    [Activity(Label = "E-mail to support",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class EmailBackupActivity : AppCompatActivity, IEmailBackupView
    {
        private const string ParameterEventLog = "ParameterEventLog";

        private IEmailBackupPresenter _presenter;
        private EditText _etxtBackupPassword;

        public bool IsEventLog => Intent.GetBooleanExtra(ParameterEventLog, false);

        /// <param name="eventLog">true to mail the event log, false to mail the database backup</param>
        public static Intent CreateIntent(Context context, bool eventLog)
        {
            var intent = new Intent(context, typeof(EmailBackupActivity));
            intent.PutExtra(ParameterEventLog, eventLog);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.EmailBackupActivityView);

            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            CreatePresenter();

            // The presenter keeps the view: CreateBackup answers through it.
            _presenter.OnCreate(this);

            FindViewById<TextView>(Resource.Id.txtExplain).Text = _presenter.ExplainText;
            FindViewById<TextView>(Resource.Id.txtExplainPassword).Text = _presenter.ExplainPasswordText;
            _etxtBackupPassword = FindViewById<EditText>(Resource.Id.etxtBackupPassword);
            FindViewById<Button>(Resource.Id.btnSend).Click += (sender, e) => _presenter.CreateBackup(_etxtBackupPassword.Text);
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = IsEventLog ? context.CreateEmailLogPresenter() : context.CreateEmailBackupPresenter();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #region Implementation of IEmailBackupView

        public string GetOperatingSystemVersion()
        {
            return $"Android {Build.VERSION.Release} (API {(int)Build.VERSION.SdkInt}), {Build.Model}";
        }

        /// <summary>
        /// The zip lies in the app's private folder, so the mail app gets it through the app's
        /// FileProvider with a read grant. Android throws when no app takes the send intent.
        /// </summary>
        public void ComposeMail(string pathToBackup)
        {
            var attachment = FileProvider.GetUriForFile(this, PackageName + ".provider", new Java.IO.File(pathToBackup));

            var intent = new Intent(Intent.ActionSend);
            intent.SetType("application/zip");
            intent.PutExtra(Intent.ExtraEmail, new[] { _presenter.RecipentEmailAddress });
            intent.PutExtra(Intent.ExtraSubject, _presenter.EmailSubject);
            intent.PutExtra(Intent.ExtraText, _presenter.EmailMessage);
            intent.PutExtra(Intent.ExtraStream, attachment);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            try
            {
                StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                ShowToast(_presenter.NoMailConfiguredMessage);
            }
        }

        public void ShowToast(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        #endregion
    }
}
