/*
 * Hosts sign-in as the view for two presenters: one for login and one for the app link. Links
 * arrive by launch (OnCreate), by a relaunch into the running task (OnNewIntent) or from a QR
 * scan. They are split into single sign-on answers for the login presenter and settings links for
 * the app link presenter. Offline users are listed, and tapping a user opens the PIN dialog. The
 * dialog reports back through the ICallback methods, and this class forwards those calls to the
 * login presenter. A successful sign-in stores the user id in settings and starts one of two
 * overview activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;
using Xamarin.Essentials;
using ZXing.Mobile;
using AlertDialog = Android.App.AlertDialog;

namespace ObservationApp
{
    /// <summary>
    /// The first screen. It prepares the app's storage, takes connection settings from an app link
    /// or its QR code, and signs the user in (with username and password, single sign-on, or
    /// offline with the PIN of a user who signed in before). SingleTask: an app link opened while
    /// the app runs comes back here, on top of a fresh sign-in.
    /// </summary>
    [Activity(Label = "@string/app_name", Theme = "@style/ObsApi", MainLauncher = true, LaunchMode = LaunchMode.SingleTask)]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { ObservationApplication.AppLinkScheme, OidcHelperConstants.CallbackSchemes.MockApp })]
    public class LoginActivity : AppCompatActivity, ILoginView, IAppLinkView, EnterAppPinDialogFragment.ICallback
    {
        // Fragment tag under which the PIN dialog is shown.
        private const string TagEnterAppPin = "EnterAppPin";

        private ObservationApiContext _context;
        private ILoginPresenter _loginPresenter;
        private IAppLinkPresenter _appLinkPresenter;

        private TextView _txtConnectionSettings;
        private View _llSignIn;
        private View _llCredentials;
        private EditText _etxtUsername;
        private EditText _etxtPassword;
        private CheckBox _cbRememberUsername;
        private Button _btnSignIn;
        private Button _btnOidcSignIn;
        private TextView _txtSignInError;
        private TextView _txtOfflineUsers;
        private ListView _lvOfflineUsers;

        // Kept in the same order as the list adapter's rows, so a click position maps straight to
        // a user.
        private List<User> _offlineUsers = new List<User>();

        /// <summary>
        /// The user signed in with single sign-on, until the PIN for offline sign-in is created.
        /// </summary>
        private User _userWithoutPin;

        // The context's settings must be this app's ObservationApiSettings; otherwise the cast
        // throws.
        private ObservationApiSettings Settings => (ObservationApiSettings)_context.Settings;

        public string Username
        {
            // Getters read the view directly, while setters post the change to the UI thread so
            // the presenter can call them from any thread.
            get => _etxtUsername.Text;
            set => RunOnUiThread(() => _etxtUsername.Text = value);
        }

        public string Password
        {
            get => _etxtPassword.Text;
            set => RunOnUiThread(() => _etxtPassword.Text = value);
        }

        public bool IsLoginButtonEnabled
        {
            get => _btnSignIn.Enabled;
            set => RunOnUiThread(() => _btnSignIn.Enabled = value);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials and the ZXing scanner both need to be initialized before their
            // first use, which in this class is the QR scan.
            Platform.Init(this, savedInstanceState);
            MobileBarcodeScanner.Initialize(Application);

            SetContentView(Resource.Layout.LoginActivityView);

            _txtConnectionSettings = FindViewById<TextView>(Resource.Id.txtConnectionSettings);
            _llSignIn = FindViewById(Resource.Id.llSignIn);
            _llCredentials = FindViewById(Resource.Id.llCredentials);
            _etxtUsername = FindViewById<EditText>(Resource.Id.etxtUsername);
            _etxtPassword = FindViewById<EditText>(Resource.Id.etxtPassword);
            _cbRememberUsername = FindViewById<CheckBox>(Resource.Id.cbRememberUsername);
            _btnSignIn = FindViewById<Button>(Resource.Id.btnSignIn);
            _btnOidcSignIn = FindViewById<Button>(Resource.Id.btnOidcSignIn);
            _txtSignInError = FindViewById<TextView>(Resource.Id.txtSignInError);
            _txtOfflineUsers = FindViewById<TextView>(Resource.Id.txtOfflineUsers);
            _lvOfflineUsers = FindViewById<ListView>(Resource.Id.lvOfflineUsers);

            _context = ObservationApiContextManager.Instance.GetDefaultContext();
            // The folders and the database are made ready (restored, upgraded, migrated) before
            // any presenter reads them.
            _context.CreateBootstrapperPresenter().OnCreate();
            _loginPresenter = _context.CreateLoginPresenter();
            _appLinkPresenter = _context.CreateAppLinkPresenter();

            // Every edit is reported, and the presenter receives this view so it can update it in
            // response.
            _etxtUsername.TextChanged += (sender, e) => _loginPresenter.OnUsernameChanged(this);
            _etxtPassword.TextChanged += (sender, e) => _loginPresenter.OnPasswordChanged(this);
            _btnSignIn.Click += async (sender, e) => await _loginPresenter.LoginButtonClick(this, _cbRememberUsername.Checked);
            // The sign-on button goes through the same presenter call as the password button, but
            // always passes false for remembering the username.
            _btnOidcSignIn.Click += async (sender, e) => await _loginPresenter.LoginButtonClick(this, false);
            FindViewById(Resource.Id.btnScanSettings).Click += async (sender, e) => await ScanSettingsQrCode();
            // A tap signs the user in with a PIN, and a long press removes that user. Both look up
            // the user at the row position in _offlineUsers.
            _lvOfflineUsers.ItemClick += (sender, e) => ShowEnterAppPin(EnterAppPinPresenter.AppPinAction.Login, _offlineUsers[e.Position].UserId);
            _lvOfflineUsers.ItemLongClick += (sender, e) => ShowEnterAppPin(EnterAppPinPresenter.AppPinAction.Delete, _offlineUsers[e.Position].UserId);

            // Handles the link that started the activity, if there is one.
            HandleLink(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            // Replacing Intent makes later reads of Intent see the new link rather than the one
            // that first started the activity.
            Intent = intent;
            HandleLink(intent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The presenter receives the view on every resume, including the first one after
            // OnCreate.
            _loginPresenter.OnResume(this);
        }

        /// <summary>
        /// A link in the app link scheme carries settings; one in the sign-on callback scheme is
        /// the answer of the sign-on page.
        /// </summary>
        private void HandleLink(Intent intent)
        {
            // An intent that is not a VIEW intent with data is ignored, so a launch from the app
            // icon (ACTION_MAIN) returns here.
            if (intent?.Action != Intent.ActionView || intent.Data == null)
            {
                return;
            }

            var link = intent.Data.ToString();
            if (intent.Data.Scheme == _context.OidcCallbackScheme)
            {
                // Not awaited, because neither OnCreate nor OnNewIntent can await. The presenter
                // reports its result through the view methods.
                _ = _loginPresenter.OnOidcConnectResult(this, link);
                return;
            }

            // Every other scheme goes to the app link presenter, which decides whether the link is
            // valid.
            _appLinkPresenter.OnApplinkReceived(this, link);
        }

        /// <summary>
        /// The QR code holds the same link as the app link; a cancelled scan does nothing.
        /// </summary>
        private async Task ScanSettingsQrCode()
        {
            var result = await new MobileBarcodeScanner().Scan();
            if (result != null)
            {
                _appLinkPresenter.OnApplinkReceived(this, result.Text);
            }
        }

        public void SaveNewSettings()
        {
            // The values are the ones the app link presenter parsed from the last link it
            // received.
            Settings.SaveConnectionSettings(_appLinkPresenter.Url, _appLinkPresenter.ApiKey, _appLinkPresenter.AuthorityUrl);
        }

        /// <summary>
        /// New settings are in place: the app is prepared for them and the sign-in fields follow
        /// them (password or single sign-on).
        /// </summary>
        public void ShowSuccessDialog(string message)
        {
            // The order matters. The app is prepared for the new settings first, then the
            // presenter refreshes the sign-in fields from them, and only then is the message
            // shown.
            _appLinkPresenter.BeforeStartLogin();
            _loginPresenter.OnResume(this);
            ShowMessage("Settings", message);
        }

        public void ShowAlreadyConfiguredDialog(string message)
        {
            ShowMessage("Settings", message);
        }

        /// <summary>
        /// Another server replaces this one only when the user confirms; its data on this device
        /// is removed then.
        /// </summary>
        public void ShowWarningDialog(string message)
        {
            RunOnUiThread(() => new AlertDialog.Builder(this)
                .SetTitle("Settings")
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("Continue", (sender, e) => _appLinkPresenter.RemoveAllDataAndSaveNewSettings(this))
                .SetNegativeButton("Cancel", (sender, e) => { })
                .Show());
        }

        public void ShowInvalidUriError(string message)
        {
            ShowMessage("Settings", message);
        }

        public void ShowError(string text)
        {
            ShowMessage("Error", text);
        }

        public void NavigateToSheetOverview(string userId)
        {
            RunOnUiThread(() =>
            {
                // The user id is stored before the next activity starts, because those screens
                // read the current user from settings (AppParams.GetUserId).
                Settings.SetCurrentUserId(userId);
                StartActivity(TrialsActivity.CreateIntent(this));
            });
        }

        public void NavigateToSimpleSheetOverview(string userId)
        {
            RunOnUiThread(() =>
            {
                Settings.SetCurrentUserId(userId);
                // The simple sheet overview is the alternative screen the presenter can choose
                // instead of TrialsActivity.
                StartActivity(SheetsActivity.CreateIntent(this));
            });
        }

        public void DisplayTemporaryMessage(string message)
        {
            RunOnUiThread(() => Toast.MakeText(this, message, ToastLength.Long).Show());
        }

        public void DisplayAlert(string title, string message)
        {
            ShowMessage(title, message);
        }

        public void DisplayUnableToSignInMessage(string reasonText)
        {
            RunOnUiThread(() =>
            {
                // The message stays visible until ClearErrorMessage hides it.
                _txtSignInError.Text = reasonText;
                _txtSignInError.Visibility = ViewStates.Visible;
            });
        }

        public void DisplayInvalidUsernameOrPasswordMessage()
        {
            DisplayUnableToSignInMessage("Unknown username/password combination.");
        }

        public void ClearErrorMessage()
        {
            RunOnUiThread(() => _txtSignInError.Visibility = ViewStates.Gone);
        }

        /// <summary>
        /// Without settings there is nobody to sign in against, so only the message and the scan
        /// button are shown.
        /// </summary>
        public void SetConnectionSettingsLoaded(bool loaded, string errorMessage)
        {
            RunOnUiThread(() =>
            {
                // The text is set even when loaded is true, but the text view is then hidden, so
                // it is not seen.
                _txtConnectionSettings.Text = errorMessage;
                _txtConnectionSettings.Visibility = loaded ? ViewStates.Gone : ViewStates.Visible;
                _llSignIn.Visibility = loaded ? ViewStates.Visible : ViewStates.Gone;
                // Both sign-in options are made visible here. HideUserCredentialsFields and
                // HideOidcLogin hide one of them, so they must come after this call to take
                // effect.
                _llCredentials.Visibility = ViewStates.Visible;
                _btnOidcSignIn.Visibility = ViewStates.Visible;
            });
        }

        public IDisposable ShowSigningInDialog()
        {
            var dialog = new ProgressDialog(this);
            dialog.SetMessage("Signing in...");
            dialog.SetCancelable(false);
            RunOnUiThread(dialog.Show);
            // Disposing the returned handle dismisses the dialog. The dialog cannot be cancelled,
            // so it stays open until then.
            return Disposable.Create(() => RunOnUiThread(dialog.Dismiss));
        }

        public void SetUsername(string username)
        {
            Username = username;
        }

        public void SetRememberCheckbox(bool rememberUsername)
        {
            RunOnUiThread(() => _cbRememberUsername.Checked = rememberUsername);
        }

        public void HideUserCredentialsFields()
        {
            RunOnUiThread(() => _llCredentials.Visibility = ViewStates.Gone);
        }

        public void HideOidcLogin()
        {
            RunOnUiThread(() => _btnOidcSignIn.Visibility = ViewStates.Gone);
        }

        /// <summary>
        /// The browser comes back with a link in the sign-on callback scheme (HandleLink).
        /// </summary>
        public void PresentOidcLoginBrowser(string startUrl, string redirectUrl)
        {
            // The sign-on page opens in whichever app handles the URL through a VIEW intent.
            RunOnUiThread(() => StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(startUrl))));
        }

        public void PresentCreateOfflinePinView(User user)
        {
            // The user is kept until OnPinCreated passes them to the presenter together with the
            // new PIN.
            _userWithoutPin = user;
            ShowEnterAppPin(EnterAppPinPresenter.AppPinAction.Create, user.UserId);
        }

        public void SetOfflineUsers(IEnumerable<User> users, string currentUserId)
        {
            RunOnUiThread(() =>
            {
                // The list and the adapter are replaced together, so click positions stay aligned
                // with users.
                _offlineUsers = users.ToList();
                _lvOfflineUsers.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1,
                    _offlineUsers.Select(u => u.Username).ToList());
                // Scrolls the list to the row of the current user.
                _lvOfflineUsers.SetSelection(_offlineUsers.FindIndex(u => u.UserId == currentUserId));
                // The heading is shown only when at least one offline user exists.
                _txtOfflineUsers.Visibility = _offlineUsers.Any() ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        private void ShowEnterAppPin(EnterAppPinPresenter.AppPinAction action, string userId)
        {
            RunOnUiThread(() => EnterAppPinDialogFragment.Create(action, userId).Show(SupportFragmentManager, TagEnterAppPin));
        }

        public Task OnPinCreated(string pinCode)
        {
            // _userWithoutPin was set by PresentCreateOfflinePinView, which opened the Create
            // dialog that is calling this.
            return _loginPresenter.OnUserSetAppPinCode(this, _userWithoutPin, pinCode);
        }

        public Task<bool> OnPinEnteredForLogin(string userId, string pinCode)
        {
            // The returned bool goes back to the dialog, which closes on true and asks for another
            // try on false.
            return _loginPresenter.UserLoggedInOffline(this, userId, pinCode);
        }

        public Task<bool> OnPinEnteredForDelete(string userId, string pinCode)
        {
            return _loginPresenter.DeleteOfflineUser(this, userId, pinCode);
        }

        private void ShowMessage(string title, string message)
        {
            // Shows a plain message whose single OK button only closes it.
            RunOnUiThread(() => new AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("OK", (sender, e) => { })
                .Show());
        }
    }
}
