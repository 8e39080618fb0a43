/*
 * Backs the settings screen. OnCreate stores the view and pushes connection info, connection
 * settings, observation settings and the version string into it. Each Update method writes one
 * value to the context's settings, and some then re-push their whole group so the view shows the
 * value as stored. OnCreate must therefore run before any Update method that refreshes the view.
 * Photo compression is offered as three numeric string options that map onto two boolean settings.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    using Analytics;
    using Biometrics;
    using Communication;
    using Interfaces.Presenters;
    using Interfaces.Views;
    using Logging;
    using System.Collections.Generic;
    using Translations;

    public class SettingsPresenter : PresenterBase, ISettingsPresenter
    {
        /// <summary>
        /// Assigned in OnCreate and used by the refresh methods, which assume it is set.
        /// </summary>
        private ISettingsView _view;
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These numbers are the keys built in CompressionOptions and parsed back in
        /// UpdateCompressImage, so changing one changes which settings that option writes.
        /// </summary>
        private enum PhotoCompressionOptions
        {
            Always = 1,
            Never = 2,
            OffUntilNextSession = 3,
        };

        private IObservationApiSettings Settings => ObservationApiContext.Settings;
        private const string NotSupportedFeatureMessage = "Your backend does not support this feature";

        public SettingsPresenter(string contextId) : base(contextId)
        {
            Log.Debug(m =>
            {
                m(nameof(SettingsPresenter));
            });
        }

        public void OnCreate(ISettingsView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Configuration);

            _view = view;
            
            _view.SetConnectionInfo(BackendUri, ApiKey, AuthorityUrl);

            UpdateConnectionSettingsInView();
            UpdateObservationSettingsInView();

            // With API version V3 the context-information setting is disabled in the view and this
            // message is shown.
            if (ApiVersions.CurrentApiVersion == ApiVersions.V3)
            {
                view.DisableContextInformationSetting(NotSupportedFeatureMessage);
            }

            _view.SetVersionInfo(VersionString);
        }

        private void UpdateConnectionSettingsInView()
        {
            // Pushes the connection group together, so any update in the group refreshes all three
            // values.
            _view.SetConnectionSettings(Settings.ConnectionTimeout, Settings.MaxNumberOfPropertyValuesToUpload, Settings.UseBiometrics);
        }

        private void UpdateObservationSettingsInView()
        {
            // The GPS timeout is sent as total seconds; a 90-second timeout is passed as 90.
            _view.SetObservationSettings(
                Settings.MinPropertyViewWidth,
                Settings.ShowItemsFilterOnOpeningSheet,
                Settings.AutoFocusOnFirstProperty,
                Settings.GpsTimeout.TotalSeconds,
                Settings.CompressImages,
                Settings.NoCompressionUntilNextSession,
                Settings.DownloadContextInformation,
                Settings.UseCameraX
            );
        }

        public void UpdateConnectionTimeout(string timeoutInMinutesString)
        {
            // The raw string is handed to the settings to parse, and the refresh then shows
            // whatever value was stored.
            Settings.UpdateConnectionTimeout(timeoutInMinutesString);
            UpdateConnectionSettingsInView();
        }

        public void UpdateMaxPropertyValueUploadSize(int uploadSize)
        {
            Settings.MaxNumberOfPropertyValuesToUpload = uploadSize;
            UpdateConnectionSettingsInView();
        }

        public void UpdatePropertyViewWidth(int width)
        {
            Settings.MinPropertyViewWidth = width;
            UpdateObservationSettingsInView();
        }
        /// <summary>
        /// These setters write the value without refreshing the view, which already shows what the
        /// user chose.
        /// </summary>
        public void UpdateShowItemFilter(bool enabled)
        {
            Settings.ShowItemsFilterOnOpeningSheet = enabled;
        }

        public void UpdateAutofocusOnFirstProperty(bool enabled)
        {
            Settings.AutoFocusOnFirstProperty = enabled;
        }

        public void UpdateGpsTimeout(int seconds)
        {
            Settings.UpdateGspTimeout(seconds);
            UpdateObservationSettingsInView();
        }

        public void UpdateDownloadContextInformation(bool enabled)
        {
            Settings.DownloadContextInformation = enabled;
        }

        /// <summary>
        /// async void: callers cannot await this or observe exceptions, and the setting is written
        /// only after the biometrics check completes; the view then gets the stored value.
        /// </summary>
        public async void UpdateUseBiometrics(bool enabled)
        {
            // On a device without biometrics the request is forced off. Enabling then stores
            // false, and the refresh turns the switch back off.
            if (!await BiometricsHelper.HasBiometrics())
            {
                enabled = false;
            }

            Settings.UseBiometrics = enabled;
            UpdateConnectionSettingsInView();
        }

        public void UpdateCompressImage(string compressOption)
        {
            // int.Parse throws on a non-numeric string, and numbers other than 1 to 3 match no
            // case and leave both settings unchanged. For example, "3" stores CompressImages false
            // and NoCompressionUntilNextSession true.
            switch (int.Parse(compressOption)){
                case (int) PhotoCompressionOptions.Always:
                    Settings.CompressImages = true;
                    Settings.NoCompressionUntilNextSession = false;
                    break;
                case (int)PhotoCompressionOptions.Never:
                    Settings.CompressImages = false;
                    Settings.NoCompressionUntilNextSession = false;
                    break;
                case (int)PhotoCompressionOptions.OffUntilNextSession:
                    Settings.CompressImages = false;
                    Settings.NoCompressionUntilNextSession = true;
                    break;
            }
            
        }

        public void UpdateNoCompressUntilNextSession(bool enabled)
        {
            // Only this flag changes; CompressImages keeps its current value.
            Settings.NoCompressionUntilNextSession = enabled;
        }

        /// <summary>
        /// Virtual so subclasses can supply a different version text.
        /// </summary>
        public virtual string VersionString => ObservationApiContext.Settings.ApplicationVersion;

        private string BackendUri
        {
            get
            {
                var uri = ObservationApiContext.Settings.BackendUri;
                if (string.IsNullOrEmpty(uri))
                {
                    // The view shows this hint instead of a blank field when no backend is
                    // configured.
                    uri = "No backend url set - Use your configuration link to load settings";
                }

                return uri;
            }
        }

        private string ApiKey
        {
            get
            {
                var key = ObservationApiContext.Settings.ApiKey;
                if (string.IsNullOrEmpty(key))
                {
                    key = "No API key set";
                }

                return key;
            }
        }

        private string AuthorityUrl
        {
            get
            {
                var authorityUrl = ObservationApiContext.Settings.AuthorityUrl;            
                // A null authority URL is shown as an empty string.
                return string.IsNullOrEmpty(authorityUrl) ? string.Empty : authorityUrl;
            }
        }

        /// <summary>
        /// A new dictionary is built on each read. Keys are minute counts as strings and values are
        /// the labels shown to the user.
        /// </summary>
        public Dictionary<string, string> TimeoutOptions
        {
            get { 
                return new Dictionary<string, string>
                {
                    { "1","1 minute" },
                    { "2","2 minutes" },
                    { "5","5 minutes" },
                    { "15", "15 minutes" }
                };
            }
        }

        /// <summary>
        /// Keys are the enum values as strings ("1", "2", "3"), matching what UpdateCompressImage
        /// parses.
        /// </summary>
        public Dictionary<string, string> CompressionOptions
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { ((int) PhotoCompressionOptions.Always).ToString(),"Always" },
                    { ((int) PhotoCompressionOptions.Never).ToString(),"Never" },
                    { ((int) PhotoCompressionOptions.OffUntilNextSession).ToString(), "Off until next session" }
                };
            }
        }

        // Hack to ensure localized value
        public string ShowItemSelectionFilterLabelText => "Show " + ObservationApiContext.Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Default) + " filter";

        /// <summary>
        /// Both nouns come from the translator, so the wording follows the configured terms for
        /// item and sheet.
        /// </summary>
        public string ShowItemSelectionFilterDescriptionLabelText => "Open " + ObservationApiContext.Translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Default) + " selection filter when starting a " + ObservationApiContext.Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Default);
    }
}
