/*
 * Bootstraps the Android application process. OnCreate starts crash and analytics reporting, sets
 * up model mappings, the buffered database logger and its log factory, then builds and globally
 * registers the ObservationApiContext from subclass-supplied settings and database paths.
 * Subclasses provide the secrets, file names, factories and login activity type through the
 * abstract members. Memory callbacks drop the image cache and force a collection. Unhandled
 * Android exceptions are logged as fatal through a handler attached in the constructor.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Runtime;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using FFImageLoading;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Java.IO;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    public abstract class ApplicationBase : Application, IObservationApp
    {
        /// <summary>
        /// Shared by every subclass through the static field, so log output is tagged with the
        /// logger resolved here.
        /// </summary>
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        protected ApplicationBase(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // Attached in the constructor so the handler is in place before OnCreate runs any
            // setup.
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
        }

        protected abstract string AppCenterSecret { get; }
        protected abstract string DatabaseFileName { get; }
        protected abstract string LogDatabaseFileName { get; }

        /// <summary>
        /// Public folder name
        /// </summary>
        protected abstract string PublicPathFolderName { get; }

        /// <summary>
        /// Id of launcher icon now that each project has its own resources and different IDs
        /// </summary>
        public abstract int IcLauncherResourceId { get; }

        // The application can live without the MainActivity being alive
        public abstract Type GetLoginActivityType();

        protected abstract void InitializeSharedPreferences();

        protected abstract IObservationApiSettings CreateSettings();

        protected abstract ObservationApiContext CreateObservationApiContext(IFileSystem fileSystem,
            IObservationApiSettings settings, String databasePath, String logDatabasePath);

        protected abstract ILogFactory CreateLogFactory(IFileSystem fileSystem);

        public override void OnCreate()
        {
            base.OnCreate();

            var fileSystem = new AndroidFileSystem(ApplicationContext);

            // Started first so that later OnCreate steps run with analytics and crash reporting
            // already active.
            AppCenter.Start(AppCenterSecret, typeof(Analytics), typeof(Crashes));
            AndroidAnalyticsHelper.SetupCrashAttachments();

            MappingConfiguration.ConfigureMappings();

            var databasePath = GetDatabasePath();
            var logDatabasePath = Path.Combine(GetPersonalFolderPath(), LogDatabaseFileName);

            var detailsProvider = new AggregateLogEntryDetailsProvider(
                AndroidLogEntryDetailsProvider.Instance,
                new ServiceExtraInfoValuesLogEntryDetailsProvider("ctx", "# "));

            // The buffer is initialized with the log database path before the subclass log factory
            // is installed, and both come before settings and context creation, so later steps log
            // through the configured factory.
            var dbLoggerBuffer = DbLoggerBuffer.Instance;
            dbLoggerBuffer.Initialize(fileSystem, logDatabasePath, detailsProvider);
            LogManager.LogFactory = CreateLogFactory(fileSystem);

            var settings = CreateSettings();

            // Get access to local database through ObservationApiContext
            var apiContext = CreateObservationApiContext(fileSystem, settings, databasePath, logDatabasePath);
            // Once registered, the context is reachable through the singleton manager rather than
            // through this class.
            ObservationApiContextManager.Instance.Register(apiContext);

            // Runs after the context is registered, so subclass preference setup can use it.
            InitializeSharedPreferences();

            FFImageLoaderConfigurationHelper.Configure();
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            Log.Warn(m => m("Application OnTrimMemory alert. Clearing FFImageLoading cache"));
            // Only the in-memory image cache is cleared, and this runs at every trim level.
            ImageService.Instance.InvalidateMemoryCache();
            // Forces a blocking collection of all generations to release managed memory right
            // away.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnTrimMemory(level);
        }

        public override void OnLowMemory()
        {
            Log.Warn(m => m("Application OnTrimMemory alert. Clearing FFImageLoading cache"));
            ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            base.OnLowMemory();
        }

        /// <summary>
        /// Path of the app's personal folder, where the databases are stored.
        /// </summary>
        protected string GetPersonalFolderPath()
        {
            // Wraps the .NET Personal folder in a Java file to get its absolute path string.
            return new Java.IO.File(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal)).AbsolutePath;
        }

        protected string GetPublicPath()
        {
            var folder = PublicPathFolderName;
            // Places the public folder directly under the root of external storage.
            var file = new Java.IO.File(Android.OS.Environment.ExternalStorageDirectory, folder);
            return file.AbsolutePath;
        }

        protected string GetDatabasePath()
        {
            var folder = GetPersonalFolderPath();
            var file = DatabaseFileName;
            // For example, a personal folder "/data/files" and file name "obs.db" give
            // "/data/files/obs.db".
            return Path.Combine(folder, file);
        }

        public void NavigateUpToLoginActivity(Activity callingActivity)
        {
            callingActivity.NavigateUpTo(new Intent(callingActivity, GetLoginActivityType()));
        }

        public void StartLoginActivity(Activity callingActivity)
        {
            var intent = new Intent(callingActivity, GetLoginActivityType());
            // If the login activity already exists in the task, ClearTop removes the activities
            // above it and SingleTop reuses that instance instead of creating another.
            intent.SetFlags(ActivityFlags.SingleTop |
                            ActivityFlags.ClearTop);
            callingActivity.StartActivity(intent);
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            LogUtils.LogFatalUnhandledException(Log, e.Exception);
        }
    }
}
