/*
 * Shows the app's settings as preferences inflated from an XML resource, fills them from a
 * settings presenter and sends the user's edits back to it. OnCreatePreferences inflates the tree,
 * creates the presenter, looks up each entry, fills the two list entries' choices from presenter
 * dictionaries, registers this fragment as change listener on nine entries and only then hands
 * itself to the presenter. The presenter writes values back through the ISettingsView methods,
 * which set texts, checks and list values on the fields found earlier. OnPreferenceChange routes
 * each edit by key and decides whether the entry keeps the chosen value, while
 * OnPreferenceTreeClick opens dialogs and other activities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using AndroidX.Preference;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Bluetooth;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings
{
    /// <summary>
    /// The preferences of Resources/xml/preferences.xml. A change of a setting that
    /// SettingsPresenter handles goes through its Update method, and the entry shows what the
    /// presenter pushes back; the other entries keep their values themselves. Entries that open
    /// another screen are handled in OnPreferenceTreeClick.
    /// </summary>
    public class SettingsFragment : PreferenceFragmentCompat, ISettingsView, Preference.IOnPreferenceChangeListener
    {
        /// <summary>
        /// Fragment-manager tag under which the tips dialog is shown from the WhatsNew entry.
        /// </summary>
        private const string TagTipsDialog = "TipsDialog";

        /// <summary>
        /// The keys of the presenter's CompressionOptions, in which it numbers its options.
        /// </summary>
        private const string CompressionAlways = "1";
        private const string CompressionNever = "2";
        private const string CompressionOffUntilNextSession = "3";

        /// <summary>
        /// Created in OnCreatePreferences; every ISettingsView call on this fragment comes from it.
        /// </summary>
        private ISettingsPresenter _presenter;

        /// <summary>
        /// The backend, API key, authority and version entries get no change listener; they only
        /// show summaries set by SetConnectionInfo and SetVersionInfo.
        /// </summary>
        private Preference _backendUriPreference;
        private Preference _apiKeyPreference;
        private Preference _authorityUrlPreference;
        private ListPreference _connectionTimeoutPreference;
        private EditTextPreference _maxUploadPreference;
        private SwitchPreferenceCompat _useBiometricsPreference;
        private EditTextPreference _propertyViewWidthPreference;
        private SwitchPreferenceCompat _showItemFilterPreference;
        private SwitchPreferenceCompat _autofocusPreference;
        private EditTextPreference _gpsTimeoutPreference;
        private ListPreference _imageCompressionPreference;
        private SwitchPreferenceCompat _contextInformationPreference;
        private SwitchPreferenceCompat _useCameraXPreference;
        private Preference _versionPreference;

        /// <summary>
        /// The presenter pushes its values into the preferences as soon as it is given the view,
        /// so they are inflated and looked up first.
        /// </summary>
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // Must come first: before inflation FindPreference finds nothing, so the fields would
            // stay null and the Title assignment below would throw.
            SetPreferencesFromResource(Resource.Xml.preferences, rootKey);

            // The presenter is needed before the lookups because the two list entries take their
            // choices from its dictionaries.
            _presenter = ObservationApiContextManager.Instance.GetDefaultContext().CreateSettingsPresenter();

            _backendUriPreference = FindPreference(PreferenceKeyNames.BackendUri);
            _apiKeyPreference = FindPreference(PreferenceKeyNames.ApiKey);
            _authorityUrlPreference = FindPreference(PreferenceKeyNames.AuthorityUrl);
            // SetConnectionSettings selects an entry by the timeout's whole minutes as text (90
            // seconds gives "1"), so an entry shows as selected only when that text is one of
            // these keys.
            _connectionTimeoutPreference = FindListPreference(PreferenceKeyNames.ConnectionTimeout, _presenter.TimeoutOptions);
            // These casts throw InvalidCastException if the XML declares a different preference
            // type for the key.
            _maxUploadPreference = (EditTextPreference)FindPreference(PreferenceKeyNames.MaxNumberOfPropertyValuesToUpload);
            _useBiometricsPreference = (SwitchPreferenceCompat)FindPreference(PreferenceKeyNames.UseBiometrics);
            _propertyViewWidthPreference = (EditTextPreference)FindPreference(PreferenceKeyNames.MinimumPropertyViewWidth);
            _showItemFilterPreference = (SwitchPreferenceCompat)FindPreference(PreferenceKeyNames.ShowItemsFilterOnOpeningSheet);
            _autofocusPreference = (SwitchPreferenceCompat)FindPreference(PreferenceKeyNames.AutoFocusOnFirstProperty);
            _gpsTimeoutPreference = (EditTextPreference)FindPreference(PreferenceKeyNames.GpsTimeout);
            _imageCompressionPreference = FindListPreference(PreferenceKeyNames.ImageCompression, _presenter.CompressionOptions);
            _contextInformationPreference = (SwitchPreferenceCompat)FindPreference(PreferenceKeyNames.ContextInformation);
            _useCameraXPreference = (SwitchPreferenceCompat)FindPreference(PreferenceKeyNames.UseCameraX);
            _versionPreference = FindPreference(PreferenceKeyNames.AppInfoVersion);

            // The presenter's texts follow the trial terminology of the translator.
            _showItemFilterPreference.Title = _presenter.ShowItemSelectionFilterLabelText;
            _showItemFilterPreference.Summary = _presenter.ShowItemSelectionFilterDescriptionLabelText;

            // Only these entries are routed through OnPreferenceChange; the others never reach the
            // presenter from here.
            foreach (var preference in new Preference[] { _connectionTimeoutPreference, _maxUploadPreference, _useBiometricsPreference, _propertyViewWidthPreference,
                         _showItemFilterPreference, _autofocusPreference, _gpsTimeoutPreference, _imageCompressionPreference, _contextInformationPreference })
            {
                preference.OnPreferenceChangeListener = this;
            }

            // Last, because the presenter's setters dereference every field assigned above; called
            // earlier they would find nulls.
            _presenter.OnCreate(this);
        }

        /// <summary>
        /// Entries (shown texts) come from the values and entry values (stored) from the keys; a
        /// Dictionary enumerates Keys and Values in the same order, so the i-th text lines up with
        /// the i-th key, e.g. {"1": "Always"} stores "1" and shows "Always".
        /// </summary>
        private ListPreference FindListPreference(string key, Dictionary<string, string> options)
        {
            var preference = (ListPreference)FindPreference(key);
            preference.SetEntries(options.Values.ToArray());
            preference.SetEntryValues(options.Keys.ToArray());
            return preference;
        }

        /// <summary>
        /// Returning false leaves the stored value and the shown entry unchanged; returning true
        /// lets the preference store newValue. Switches deliver a boxed Boolean, which the (bool)
        /// casts unbox.
        /// </summary>
        public bool OnPreferenceChange(Preference preference, Java.Lang.Object newValue)
        {
            switch (preference.Key)
            {
                // The presenter pushes these back as stored (biometrics stay off without a sensor,
                // a width or timeout as kept), so the entry waits for that instead of taking the
                // chosen value. A number that does not parse changes nothing.
                case PreferenceKeyNames.ConnectionTimeout:
                    // The chosen key is passed as text; the presenter parses it.
                    _presenter.UpdateConnectionTimeout(newValue.ToString());
                    return false;
                case PreferenceKeyNames.MaxNumberOfPropertyValuesToUpload:
                    // int.TryParse accepts a sign and surrounding whitespace, so " -3 " reaches
                    // the presenter as -3; any range limit is the presenter's.
                    if (int.TryParse(newValue.ToString(), out var uploadSize))
                    {
                        _presenter.UpdateMaxPropertyValueUploadSize(uploadSize);
                    }

                    return false;
                case PreferenceKeyNames.UseBiometrics:
                    _presenter.UpdateUseBiometrics((bool)newValue);
                    return false;
                case PreferenceKeyNames.MinimumPropertyViewWidth:
                    if (int.TryParse(newValue.ToString(), out var width))
                    {
                        _presenter.UpdatePropertyViewWidth(width);
                    }

                    return false;
                case PreferenceKeyNames.GpsTimeout:
                    if (int.TryParse(newValue.ToString(), out var seconds))
                    {
                        _presenter.UpdateGpsTimeout(seconds);
                    }

                    return false;
                // These the presenter only stores, so the entry takes the chosen value.
                case PreferenceKeyNames.ShowItemsFilterOnOpeningSheet:
                    _presenter.UpdateShowItemFilter((bool)newValue);
                    return true;
                case PreferenceKeyNames.AutoFocusOnFirstProperty:
                    _presenter.UpdateAutofocusOnFirstProperty((bool)newValue);
                    return true;
                case PreferenceKeyNames.ImageCompression:
                    // Passes one of the compression keys, e.g. "3" for off until the next session.
                    _presenter.UpdateCompressImage(newValue.ToString());
                    return true;
                case PreferenceKeyNames.ContextInformation:
                    _presenter.UpdateDownloadContextInformation((bool)newValue);
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returning true marks the click as handled; keys not listed fall to the base handling.
        /// </summary>
        public override bool OnPreferenceTreeClick(Preference preference)
        {
            switch (preference.Key)
            {
                case PreferenceKeyNames.WhatsNew:
                    // Shown in the parent fragment manager, so the dialog belongs to the hosting
                    // activity.
                    TipsDialogFragment.GetInstance().Show(ParentFragmentManager, TagTipsDialog);
                    return true;
                case PreferenceKeyNames.TestBluetoothDevice:
                    StartActivity(new Intent(Activity, typeof(BluetoothDeviceTestActivity)));
                    return true;
                case PreferenceKeyNames.EventLog:
                    StartActivity(ViewLogActivity.CreateIntent(Activity));
                    return true;
                case PreferenceKeyNames.DatabaseBackup:
                    // The same activity serves both the backup and the log e-mail entries, told
                    // apart only by this flag: false here, true for EventLogEmail.
                    StartActivity(EmailBackupActivity.CreateIntent(Activity, false));
                    return true;
                case PreferenceKeyNames.EventLogEmail:
                    StartActivity(EmailBackupActivity.CreateIntent(Activity, true));
                    return true;
                default:
                    return base.OnPreferenceTreeClick(preference);
            }
        }

        #region Implementation of ISettingsView

        public void SetConnectionInfo(string backendUrl, string apiKey, string authorityUrl)
        {
            _backendUriPreference.Summary = backendUrl;
            _apiKeyPreference.Summary = apiKey;
            _authorityUrlPreference.Summary = authorityUrl;
        }

        public void SetConnectionSettings(TimeSpan timeout, int maxPropertyValueUploadSize, bool useBiometrics)
        {
            // The cast truncates, so 90 seconds becomes "1" and anything under a minute becomes
            // "0".
            _connectionTimeoutPreference.Value = ((int)timeout.TotalMinutes).ToString();
            _maxUploadPreference.Text = maxPropertyValueUploadSize.ToString();
            _useBiometricsPreference.Checked = useBiometrics;
        }

        public void SetVersionInfo(string appVersion)
        {
            _versionPreference.Summary = appVersion;
        }

        public void SetObservationSettings(int propertyColumnWidth, bool openFilterWhenStartObserving, bool autofocusFirstPropertyView, double gpsTimeOut,
            bool imageCompressionEnabled, bool NoCompressionUntilNextSession, bool downloadContextInformationEnabled, bool useCameraX)
        {
            _propertyViewWidthPreference.Text = propertyColumnWidth.ToString();
            _showItemFilterPreference.Checked = openFilterWhenStartObserving;
            _autofocusPreference.Checked = autofocusFirstPropertyView;
            // Truncates toward zero: 29.9 shows as "29".
            _gpsTimeoutPreference.Text = ((int)gpsTimeOut).ToString();
            // Enabled compression wins over the until-next-session flag: (true, true) gives "1",
            // (false, true) gives "3", (false, false) gives "2".
            _imageCompressionPreference.Value = imageCompressionEnabled ? CompressionAlways
                : NoCompressionUntilNextSession ? CompressionOffUntilNextSession : CompressionNever;
            // A switch disabled by DisableContextInformationSetting stays off.
            _contextInformationPreference.Checked = downloadContextInformationEnabled && _contextInformationPreference.Enabled;
            _useCameraXPreference.Checked = useCameraX;
        }

        public void DisableContextInformationSetting(string message)
        {
            // Removing the listener stops the switch from reporting any later change to the
            // presenter; the message replaces its summary.
            _contextInformationPreference.OnPreferenceChangeListener = null;
            _contextInformationPreference.Checked = false;
            _contextInformationPreference.Enabled = false;
            _contextInformationPreference.Summary = message;
        }

        #endregion
    }
}
