/*
 * Declares the settings contract that the client reads for connection, storage, device, login and
 * scanning options. Most members are properties, and only some have setters: values such as
 * CompressImages or LastUsedUsername can be changed through this contract, while BackendUri,
 * ApiKey and DeviceId are read-only here. Footer settings are addressed by trial, location and
 * user through a get and save pair. The two timeouts have no setters and change only through the
 * two Update methods.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Enums;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public interface IObservationApiSettings
    {
        string CurrentUserId { get; }
        string BackendUri { get; }
        string AuthorityUrl { get; set; }
        string ConnectionSettingsDependantDirectory { get; }
        TimeSpan ConnectionTimeout { get; }
        TimeSpan GpsTimeout { get; }
        bool CompressImages { get; set; }
        bool UseCameraX { get; set; }
        bool UseBiometrics { get; set; }
        bool NoCompressionUntilNextSession { get; set; }
        bool IsOnline { get; }
        ApplicationEnum Application { get; set; }
        string ConnectionType { get; }
        string LoginBackgroundName { get; }
        string LoginLogoName { get; }
        /// <summary>
        /// Takes the same trial, location and user ids as SaveFooterSettings, so a saved
        /// FooterSettings value is addressed by that triple of ids.
        /// </summary>
        FooterSettings GetFooterSettings(string trialId, string locationId, string userId);
        void SaveFooterSettings(string trialId, string locationId, string userId, FooterSettings settings);
        string PublicDirectory { get; }
        string PersonalDirectory { get; }
        string PhotoDirectory { get; }
        string ThumbnailDirectory { get; }
        string DeviceId { get; }
        string ApplicationName { get; }
        string ApplicationVersion { get; }
        string ApiKey { get; }
        int MaxNumberOfPropertyValuesToUpload { get; set; }
        int MaxNumberOfItemsToUpload { get; }
        int ShowCodetableFilter { get; }
        void GenerateConnectionDependentDirectory();
        string SelectedBluetoothScannerMacAddress { get; set; }
        string BluetoothEndOfLineIndicatorAscii { get; }
        bool IsBluetoothEnabled { get; }
        bool ShowItemsFilterOnOpeningSheet { get;set; }
        bool WasLastBluetoothConnectAttemptSuccess { get; set; }
        string LastUsedUsername { get; set; }
        bool RememberUsername { get; set; }
        int MinPropertyViewWidth { get; set; }
        bool MovedPicturesToPrivateFolder { get; set; }
        bool HasShownTips { get; set; }
        bool ScanForValue { get; set; }
        string ScanIntentAction { get; }
        string ScanIntentExtraBarcode { get; }
        bool UseSimpleSheetOverview { get; }
        bool AutoFocusOnFirstProperty { get; set; }
        bool AccountStoreHasBeenMigrated { get; set; }
        bool IsOidcLoginAvailable { get; }
        void ClearCurrentUser();
        /// <summary>
        /// Takes the minutes as a string, while UpdateGspTimeout takes whole seconds as an int,
        /// even though both timeouts are exposed as TimeSpan values.
        /// </summary>
        void UpdateConnectionTimeout(string minutesAsString);
        void UpdateGspTimeout(int seconds);
        bool DownloadContextInformation { get; set; }
        bool ShowDeepSearchButtonInSheetsView { get; }
        bool HasUseBiometricsDialogBeShown { get; set; }
    }
}
