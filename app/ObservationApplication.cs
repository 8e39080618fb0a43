using System;
using Android.App;
using Android.Runtime;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Droid.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using NORVEVIA.ObservationApi.Client.UI.Droid;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace ObservationApp
{
    /// <summary>
    /// The app: supplies what ApplicationBase leaves open and registers the context "ctx" that
    /// every screen asks for. The server is not named here; an app link brings it.
    /// </summary>
    [Application(Label = "@string/app_name", Theme = "@style/ObsApi")]
    public class ObservationApplication : ApplicationBase
    {
        /// <summary>
        /// Scheme of the app links (and QR codes) that carry the connection settings.
        /// </summary>
        public const string AppLinkScheme = "obsapp";

        private ObservationApiSettings _settings;

        public ObservationApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Read from the app's resources, where a build puts its own secret; empty (App Center
        /// off) unless one is put there.
        /// </summary>
        protected override string AppCenterSecret => GetString(Resource.String.app_center_secret);

        protected override string DatabaseFileName => "observations.db3";

        protected override string LogDatabaseFileName => "eventlog.db3";

        protected override string PublicPathFolderName => "ObservationApp";

        public override int IcLauncherResourceId => Resource.Drawable.ic_launcher;

        public override Type GetLoginActivityType()
        {
            return typeof(LoginActivity);
        }

        protected override void InitializeSharedPreferences()
        {
            _settings.ResetSessionSettings();
        }

        protected override IObservationApiSettings CreateSettings()
        {
            _settings = new ObservationApiSettings(ApplicationContext, GetPersonalFolderPath(), GetPublicPath());
            return _settings;
        }

        protected override ObservationApiContext CreateObservationApiContext(IFileSystem fileSystem,
            IObservationApiSettings settings, string databasePath, string logDatabasePath)
        {
            return new ObservationApiContext(fileSystem, "ctx", databasePath, logDatabasePath, settings,
                new AndroidAnalyticsHelper(), new ValueViewTypes(), typeof(AndroidBluetoothDeviceConnector),
                AppLinkScheme, OidcHelperConstants.CallbackSchemes.MockApp);
        }

        protected override ILogFactory CreateLogFactory(IFileSystem fileSystem)
        {
            return new AppLogFactory(GetString(Resource.String.app_name));
        }
    }
}
