using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Bluetooth;
using Android.Content;
using Android.Preferences;
using Newtonsoft.Json;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Enums;
using Xamarin.Essentials;

namespace ObservationApp
{
    /// <summary>
    /// The app's settings, kept in the default SharedPreferences under Core's PreferenceKeyNames so
    /// they outlive a restart. A new install knows no server: address, API key and authority come
    /// only from an app link (SaveConnectionSettings).
    /// </summary>
    public class ObservationApiSettings : IObservationApiSettings
    {
        // Keys of values only this class writes; PreferenceKeyNames has no name for them.
        private const string KeyConnectionDependentDirectory = "connection_dependent_directory";
        private const string KeyDeviceId = "device_id";
        private const string KeyApplication = "application";
        private const string KeyShowDeepSearchButton = "configuration_show_deep_search_button";
        private const string KeyFooterSettingsFormat = "footer_settings_{0}_{1}_{2}";

        private const string DefaultConnectionTimeoutMinutes = "2";
        private const int DefaultGpsTimeoutSeconds = 30;
        private const int DefaultMaxNumberOfPropertyValuesToUpload = 500;
        private const int DefaultMaxNumberOfItemsToUpload = 500;
        private const int DefaultShowCodetableFilter = 10;
        private const int DefaultMinPropertyViewWidth = 200;
        private const string DefaultBluetoothEndOfLineIndicator = "13 10";

        private readonly Context _context;
        private readonly ISharedPreferences _preferences;

        public ObservationApiSettings(Context context, string personalDirectory, string publicDirectory)
        {
            _context = context;
            _preferences = PreferenceManager.GetDefaultSharedPreferences(context);
            PersonalDirectory = personalDirectory;
            PublicDirectory = publicDirectory;
        }

        public string CurrentUserId => GetString(PreferenceKeyNames.CurrentUserId, null);

        public string BackendUri => GetString(PreferenceKeyNames.BackendUri, string.Empty);

        public string ApiKey => GetString(PreferenceKeyNames.ApiKey, string.Empty);

        /// <summary>
        /// Null while unset, as a link without an authority gives it: AppLinkPresenter compares the
        /// two to tell whether the same link changed the sign-in.
        /// </summary>
        public string AuthorityUrl
        {
            get => GetString(PreferenceKeyNames.AuthorityUrl, null);
            set => PutString(PreferenceKeyNames.AuthorityUrl, value);
        }

        /// <summary>
        /// An app link with an authority switches sign-in to OIDC; without one the app signs in
        /// with username and password.
        /// </summary>
        public bool IsOidcLoginAvailable => !string.IsNullOrEmpty(AuthorityUrl);

        public string ConnectionSettingsDependantDirectory => GetString(KeyConnectionDependentDirectory, string.Empty);

        public TimeSpan ConnectionTimeout =>
                TimeSpan.FromMinutes(int.Parse(GetString(PreferenceKeyNames.ConnectionTimeout, DefaultConnectionTimeoutMinutes)));

        public TimeSpan GpsTimeout => TimeSpan.FromSeconds(GetInt(PreferenceKeyNames.GpsTimeout, DefaultGpsTimeoutSeconds));

        public bool CompressImages
        {
            get => GetBoolean(PreferenceKeyNames.ImageCompression, true);
            set => PutBoolean(PreferenceKeyNames.ImageCompression, value);
        }

        public bool UseCameraX
        {
            get => GetBoolean(PreferenceKeyNames.UseCameraX, false);
            set => PutBoolean(PreferenceKeyNames.UseCameraX, value);
        }

        public bool UseBiometrics
        {
            get => GetBoolean(PreferenceKeyNames.UseBiometrics, false);
            set => PutBoolean(PreferenceKeyNames.UseBiometrics, value);
        }

        /// <summary>
        /// Stored so it survives the screens of one session; the application removes it at start
        /// (ResetSessionSettings).
        /// </summary>
        public bool NoCompressionUntilNextSession
        {
            get => GetBoolean(PreferenceKeyNames.NoCompressUntilNextSession, false);
            set => PutBoolean(PreferenceKeyNames.NoCompressUntilNextSession, value);
        }

        /// <summary>
        /// The mock switch forces the app offline, so work without a connection can be tried out.
        /// </summary>
        public bool IsOnline => !GetBoolean(PreferenceKeyNames.ForceOfflineMockApp, false)
                                && Connectivity.NetworkAccess == NetworkAccess.Internet;

        public ApplicationEnum Application
        {
            get => (ApplicationEnum)GetInt(KeyApplication, (int)ApplicationEnum.Mock);
            set => _preferences.Edit().PutInt(KeyApplication, (int)value).Apply();
        }

        public string ConnectionType => string.Join(", ", Connectivity.ConnectionProfiles);

        public string LoginBackgroundName => string.Empty;

        public string LoginLogoName => string.Empty;

        /// <summary>
        /// Null when none were saved: the presenters then use their defaults (footer shown, no
        /// properties selected).
        /// </summary>
        public FooterSettings GetFooterSettings(string trialId, string locationId, string userId)
        {
            var json = GetString(string.Format(KeyFooterSettingsFormat, trialId, locationId, userId), null);
            return json == null ? null : JsonConvert.DeserializeObject<FooterSettings>(json);
        }

        public void SaveFooterSettings(string trialId, string locationId, string userId, FooterSettings settings)
        {
            PutString(string.Format(KeyFooterSettingsFormat, trialId, locationId, userId), JsonConvert.SerializeObject(settings));
        }

        public string PublicDirectory { get; }

        public string PersonalDirectory { get; }

        /// <summary>
        /// Photos are kept per connection, so photos of another server never mix with these.
        /// </summary>
        public string PhotoDirectory => Path.Combine(PersonalDirectory, ConnectionSettingsDependantDirectory, "photos");

        public string ThumbnailDirectory => Path.Combine(PersonalDirectory, ConnectionSettingsDependantDirectory, "thumbnails");

        /// <summary>
        /// Made once per install, so the server can tell devices apart.
        /// </summary>
        public string DeviceId
        {
            get
            {
                var deviceId = GetString(KeyDeviceId, null);
                if (deviceId == null)
                {
                    deviceId = Guid.NewGuid().ToString();
                    PutString(KeyDeviceId, deviceId);
                }

                return deviceId;
            }
        }

        public string ApplicationName => _context.GetString(Resource.String.app_name);

        public string ApplicationVersion => VersionInfo.CurrentVersion.VersionString;

        public int MaxNumberOfPropertyValuesToUpload
        {
            get => GetInt(PreferenceKeyNames.MaxNumberOfPropertyValuesToUpload, DefaultMaxNumberOfPropertyValuesToUpload);
            set => _preferences.Edit().PutInt(PreferenceKeyNames.MaxNumberOfPropertyValuesToUpload, value).Apply();
        }

        public int MaxNumberOfItemsToUpload => DefaultMaxNumberOfItemsToUpload;

        public int ShowCodetableFilter => GetInt(PreferenceKeyNames.ShowCodetableFilter, DefaultShowCodetableFilter);

        /// <summary>
        /// The folder is named after a hash of server address and API key, so it stays the same
        /// for the same connection and differs for another.
        /// </summary>
        public void GenerateConnectionDependentDirectory()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(BackendUri + "\n" + ApiKey));
                PutString(KeyConnectionDependentDirectory, string.Concat(hash.Take(8).Select(b => b.ToString("x2"))));
            }
        }

        public string SelectedBluetoothScannerMacAddress
        {
            get => GetString(PreferenceKeyNames.SelectedBluetoothDevice, null);
            set => PutString(PreferenceKeyNames.SelectedBluetoothDevice, value);
        }

        public string BluetoothEndOfLineIndicatorAscii =>
                GetString(PreferenceKeyNames.BluetoothEndOfLineIndicator, DefaultBluetoothEndOfLineIndicator);

        public bool IsBluetoothEnabled => BluetoothAdapter.DefaultAdapter?.IsEnabled ?? false;

        public bool ShowItemsFilterOnOpeningSheet
        {
            get => GetBoolean(PreferenceKeyNames.ShowItemsFilterOnOpeningSheet, false);
            set => PutBoolean(PreferenceKeyNames.ShowItemsFilterOnOpeningSheet, value);
        }

        public bool WasLastBluetoothConnectAttemptSuccess
        {
            get => GetBoolean(PreferenceKeyNames.WasLastBluetoothConnectAttemptSuccess, false);
            set => PutBoolean(PreferenceKeyNames.WasLastBluetoothConnectAttemptSuccess, value);
        }

        public string LastUsedUsername
        {
            get => GetString(PreferenceKeyNames.LastUsedUsername, string.Empty);
            set => PutString(PreferenceKeyNames.LastUsedUsername, value);
        }

        public bool RememberUsername
        {
            get => GetBoolean(PreferenceKeyNames.RememberUsername, true);
            set => PutBoolean(PreferenceKeyNames.RememberUsername, value);
        }

        public int MinPropertyViewWidth
        {
            get => GetInt(PreferenceKeyNames.MinimumPropertyViewWidth, DefaultMinPropertyViewWidth);
            set => _preferences.Edit().PutInt(PreferenceKeyNames.MinimumPropertyViewWidth, value).Apply();
        }

        public bool MovedPicturesToPrivateFolder
        {
            get => GetBoolean(nameof(MovedPicturesToPrivateFolder), false);
            set => PutBoolean(nameof(MovedPicturesToPrivateFolder), value);
        }

        /// <summary>
        /// Kept per app version, so the tips come again after an update.
        /// </summary>
        public bool HasShownTips
        {
            get => GetBoolean(PreferenceKeyNames.GetHasShownTipsKeyForCurrentAppVersion(), false);
            set => PutBoolean(PreferenceKeyNames.GetHasShownTipsKeyForCurrentAppVersion(), value);
        }

        public bool ScanForValue
        {
            get => GetBoolean(PreferenceKeyNames.ScanForValue, false);
            set => PutBoolean(PreferenceKeyNames.ScanForValue, value);
        }

        public string ScanIntentAction => GetString(PreferenceKeyNames.ScanIntentAction, string.Empty);

        public string ScanIntentExtraBarcode => GetString(PreferenceKeyNames.ScanIntentExtraBarcode, string.Empty);

        public bool UseSimpleSheetOverview => GetBoolean(PreferenceKeyNames.UseSimpleSheetOverview, false);

        public bool AutoFocusOnFirstProperty
        {
            get => GetBoolean(PreferenceKeyNames.AutoFocusOnFirstProperty, false);
            set => PutBoolean(PreferenceKeyNames.AutoFocusOnFirstProperty, value);
        }

        public bool AccountStoreHasBeenMigrated
        {
            get => GetBoolean(PreferenceKeyNames.AccountStoreHasBeenMigrated, false);
            set => PutBoolean(PreferenceKeyNames.AccountStoreHasBeenMigrated, value);
        }

        public bool DownloadContextInformation
        {
            get => GetBoolean(PreferenceKeyNames.ContextInformation, true);
            set => PutBoolean(PreferenceKeyNames.ContextInformation, value);
        }

        public bool ShowDeepSearchButtonInSheetsView => GetBoolean(KeyShowDeepSearchButton, false);

        public bool HasUseBiometricsDialogBeShown
        {
            get => GetBoolean(PreferenceKeyNames.DisplayUseBiometricsDialog, false);
            set => PutBoolean(PreferenceKeyNames.DisplayUseBiometricsDialog, value);
        }

        public void ClearCurrentUser()
        {
            _preferences.Edit().Remove(PreferenceKeyNames.CurrentUserId).Apply();
        }

        public void UpdateConnectionTimeout(string minutesAsString)
        {
            PutString(PreferenceKeyNames.ConnectionTimeout, minutesAsString);
        }

        public void UpdateGspTimeout(int seconds)
        {
            _preferences.Edit().PutInt(PreferenceKeyNames.GpsTimeout, seconds).Apply();
        }

        /// <summary>
        /// The user the sign-in screen let in; the screens after it read the user from here.
        /// </summary>
        public void SetCurrentUserId(string userId)
        {
            PutString(PreferenceKeyNames.CurrentUserId, userId);
        }

        /// <summary>
        /// Written by the app link screen once the user accepted the link.
        /// </summary>
        public void SaveConnectionSettings(string backendUri, string apiKey, string authorityUrl)
        {
            _preferences.Edit()
                .PutString(PreferenceKeyNames.BackendUri, backendUri)
                .PutString(PreferenceKeyNames.ApiKey, apiKey)
                .PutString(PreferenceKeyNames.AuthorityUrl, authorityUrl)
                .Apply();
        }

        /// <summary>
        /// A new session starts with photo compression on again where the last one had it off only
        /// until the next session (the settings screen stores that as compression off plus the flag).
        /// </summary>
        public void ResetSessionSettings()
        {
            if (NoCompressionUntilNextSession)
            {
                CompressImages = true;
            }

            _preferences.Edit().Remove(PreferenceKeyNames.NoCompressUntilNextSession).Apply();
        }

        private string GetString(string key, string defaultValue) => _preferences.GetString(key, defaultValue);

        private void PutString(string key, string value) => _preferences.Edit().PutString(key, value).Apply();

        private bool GetBoolean(string key, bool defaultValue) => _preferences.GetBoolean(key, defaultValue);

        private void PutBoolean(string key, bool value) => _preferences.Edit().PutBoolean(key, value).Apply();

        private int GetInt(string key, int defaultValue) => _preferences.GetInt(key, defaultValue);
    }
}
