/*
 * Builds a throwaway app environment for database tests: a unique temp folder, faked settings and
 * helpers, and an ObservationApiContext registered under the default context id, so code that
 * looks the context up globally finds it. Tests call Start to run the bootstrapper, Db to open a
 * DbContext, and Synchronize to push a canned download through the real synchronization code with
 * the server replaced. Dispose undoes the registration and removes the folder. An App must
 * therefore be disposed before the next one registers the same id.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AutoMapper;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Helpers;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using Xunit;
using Dto = NORVEVIA.ObservationApiV3.DataTransferObjects;

namespace ObservationApi.Tests.Database
{
    /// <summary>
    /// Tests in this collection register the default context ("ctx") that Core looks up
    /// globally, so they must not run at the same time as other tests that do.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class DefaultContextCollection
    {
        public const string Name = "Default context";
    }

    /// <summary>
    /// The app on a fresh, empty data folder, with Core's context registered as the default one
    /// as ApplicationBase does.
    /// </summary>
    public sealed class App : IDisposable
    {
        /// <summary>
        /// Shared by all App instances so only one thread at a time checks and sets up the static
        /// AutoMapper configuration.
        /// </summary>
        private static readonly object MappingLock = new object();
        private readonly string _folder;

        public App()
        {
            lock (MappingLock)
            {
                try
                {
                    // Reading the static configuration throws InvalidOperationException while
                    // mappings are not yet set up. That exception is the signal to configure them,
                    // so configuration happens once per process.
                    _ = Mapper.Configuration;
                }
                catch (InvalidOperationException)
                {
                    MappingConfiguration.ConfigureMappings();
                }
            }

            // A new GUID per App keeps each test's databases and directories apart. The "N" format
            // gives 32 hex digits without hyphens.
            _folder = Path.Combine(Path.GetTempPath(), "obs-" + Guid.NewGuid().ToString("N"));
            FileSystem = new AndroidFileSystem(new ContextWrapper());
            Settings = Fake.Of<IObservationApiSettings>(
                ("ApplicationName", "Observations"),
                ("PersonalDirectory", Path.Combine(_folder, "personal")),
                ("PublicDirectory", Path.Combine(_folder, "public")),
                ("ConnectionSettingsDependantDirectory", "api.test"));
            // Both SQLite files live under the temp folder's db directory, so deleting the folder
            // in Dispose removes them too.
            Context = new ObservationApiContext(FileSystem, ObservationApiContextManager.DefaultContextId,
                Path.Combine(_folder, "db", "observations.sqlite"), Path.Combine(_folder, "db", "log.sqlite"),
                Settings, Fake.Of<IAnalyticsHelper>(), Fake.Of<IGetViewType>(), null, "obs", "obs-oidc");
            // Registration is asserted so that a refused registration fails the test here, not
            // later in code that looks up the default context.
            Assert.True(ObservationApiContextManager.Instance.Register(Context));
        }

        public IFileSystem FileSystem { get; }

        public IObservationApiSettings Settings { get; }

        public ObservationApiContext Context { get; }

        /// <summary>
        /// What the app does on every start.
        /// </summary>
        public void Start() => new BootstrapperPresenter(Context.ContextId).OnCreate();

        /// <summary>
        /// Each call opens a new DbContext, and the caller is responsible for disposing it.
        /// </summary>
        public DbContext Db() => Context.DbContextFactory.Create();

        /// <summary>
        /// Runs SynchronizationService.UpdateLocalData for U1 with the server answering the given
        /// download (and service information without features beyond the bulk download).
        /// </summary>
        public void Synchronize(Dto.DownloadResponse download)
        {
            var serviceInformation = new Dto.ServiceInformation { ServiceId = "svc", Version = "v4", SupportedFeatures = new[] { "bulk.download" } };
            // Only ServiceInformation and Download are answered. Any other facade member returns
            // null or a default value from Fake.
            var server = Fake.Of<IObservationApiFacade>(
                ("ServiceInformation", Task.FromResult(serviceInformation)),
                ("Download", Task.FromResult(download)));
            // GetAwaiter().GetResult() blocks until the update finishes and rethrows its exception
            // unwrapped rather than as an AggregateException.
            new OfflineSynchronizationService(this, server)
                .UpdateLocalData(Fake.Of<ISynchronisationDialog>(), Download.User, "session", CancellationToken.None)
                .GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            // Unregistering comes first so the default id is free for the next App even if
            // deleting the folder fails.
            ObservationApiContextManager.Instance.TryUnregister(Context.ContextId, out _);
            try
            {
                // An IOException, such as a file still in use, is ignored so cleanup cannot fail a
                // test that otherwise passed.
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Keeps the base class's synchronization logic but overrides its factory methods. No HTTP
        /// client is built, and every server call goes to the given facade.
        /// </summary>
        private class OfflineSynchronizationService : SynchronizationService
        {
            private readonly IObservationApiFacade _server;

            public OfflineSynchronizationService(App app, IObservationApiFacade server)
                : base(app.Settings, app.Context.DbContextFactory, app.FileSystem)
            {
                _server = server;
            }

            protected override IObservationApiFacade CreateObservationApiFacade() => _server;

            protected override ICreateHttpClient CreateUnauthenticatedHttpClientFactory(string backendUri, TimeSpan connectionTimeout, string apiKey) => Fake.Of<ICreateHttpClient>();

            protected override ICreateHttpClient CreateAuthenticatedHttpClientFactory(string userId) => Fake.Of<ICreateHttpClient>();
        }
    }
}
