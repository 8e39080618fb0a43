/*
 * Holds the string keys that settings are stored and read under, so every caller uses one spelling
 * per setting. Almost all of them are fixed constants. The exception is the tips key, which is
 * built at run time from the running app's version. Keys mostly share the "configuration_" or
 * "config_" prefixes, but a few, such as SelectedBluetoothDevice and CurrentUserId, do not, so the
 * stored name must be read from the constant rather than inferred.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class PreferenceKeyNames
    {
        // Must bee kept in sync with keys Res\Xml\preferences.xml
        public const string BackendUri = "configuration_connection_backenduri";
        public const string AuthorityUrl = "configuration_connection_authorityurl";
        public const string ConnectionTimeout = "configuration_connection_timeout";
        public const string ImageCompression = "configuration_image_compression";
        public const string UseBiometrics = "configuration_use_biometrics";
        public const string NoCompressUntilNextSession = "configuration_no_compress_until_next_session";
        public const string NoCompressUntilNextSessionStr = "configuration_no_compress_until_next_session_str";
        public const string ApiKey = "configuration_api_key";
        public const string UseCameraX = "configuration_use_camerax";
        public const string TestBluetoothDevice = "configuration_test_bluetooth_device";
        public const string DatabaseBackup = "configuration_database_backup";
        public const string AppInfoVersion = "configuration_app_info_version";
        public const string AppInfoRegCompVersion = "configuration_app_info_regcomp_version";
        public const string MaxNumberOfPropertyValuesToUpload = "configuration_connection_max_nr_pv_upload";
        public const string ShowCodetableFilter = "configuration_obervation_show_codetable_filter";
        public const string EventLog = "configuration_event_log";
        public const string EventLogEmail = "configuration_event_log_email";
        public const string WhatsNew = "configuration_whats_new";
        public const string SelectedBluetoothDevice = "selectedBluetoothDevice";
        public const string BluetoothEndOfLineIndicator = "configuration_bluetooth_endofline_indicator";
        public const string WasLastBluetoothConnectAttemptSuccess = "configuration_was_last_bluetooth_connection_attempt_successful";
        public const string LastUsedUsername = "configuration_signin_remembered_username";
        public const string RememberUsername = "configuration_signin_remember_username";
        public const string MinimumPropertyViewWidth = "configuration_min_property_view_width";
        public const string ForceOfflineMockApp = "config_force_mock_offline";
        public const string ScanForValue = "config_scan_for_value";
        public const string ScanIntentAction = "config_scan_intent_action";
        public const string ScanIntentExtraBarcode = "config_scan_intent_extra_barcode";
        public const string ShowItemsFilterOnOpeningSheet = "configuration_show_item_filter_on_opening";
        public const string CurrentUserId = "current_signed_in_user_id";
        public static string GetHasShownTipsKeyForCurrentAppVersion()
        {
            return string.Format(HasShownTipsBase, VersionInfo.CurrentVersion.VersionString);
        }
        /// <summary>
        /// Format pattern for the method above, with one slot, {0}, for the version string. A const
        /// can be declared after the method that uses it.
        /// </summary>
        private const string HasShownTipsBase = "has_shown_tips_{0}";
        public const string GpsTimeout = "configuration_gps_timeout";
        public const string UseSimpleSheetOverview = "configuration_use_simple_sheet_overview";
        public const string AccountStoreHasBeenMigrated = "config_accounts_migrated";
        public const string AutoFocusOnFirstProperty = "config_autofocus_first_property";
        public const string ContextInformation = "configuration_context_information";
        /// <summary>
        /// Whether a dialog to ask the user if they want to enable it when they are enrolled.
        /// </summary>
        public const string DisplayUseBiometricsDialog = "configuration_display_useBiometrics_dialog";
    }
}
