/*
 * Sets up one client per test, wired to a freshly started in-process server on a port the OS
 * picks, with all files in a new temp folder. The constructor configures the shared mappings once
 * under a lock, starts the server and takes its ServerState, builds fake settings pointing at the
 * server's URL, creates the database folder, then creates the context and registers it with the
 * context manager. Tests drive the client through Service, Db, SignIn and Synchronize. Dispose
 * undoes this in reverse: it unregisters the context, stops the server and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using AutoMapper;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Helpers;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using ObservationApi.Tests.Database;
using ObservationApiServer;
using Xunit;

namespace ObservationApi.Tests.Sync
{
    /// <summary>
    /// The client as ApplicationBase sets it up (settings from an app link naming the server,
    /// Basic sign-in, a fresh SQLite database, the default context "ctx"), talking to a freshly
    /// seeded stand-in server on a free port of 127.0.0.1.
    /// </summary>
    public sealed class SyncClient : IDisposable
    {
        /// <summary>
        /// Static, so all instances share it and concurrent constructors cannot run the mapping
        /// setup twice.
        /// </summary>
        private static readonly object MappingLock = new object();

        private readonly WebApplication _server;
        /// <summary>
        /// A GUID per instance keeps each client's database and photos apart from any other
        /// client's.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "obs-sync-" + Guid.NewGuid().ToString("N"));

        public ServerState Server { get; }
        public ObservationApiContext Context { get; }
        public ISynchronizationService Service => Context.SynchronizationService;

        public SyncClient()
        {
            lock (MappingLock)
            {
                // The code treats an InvalidOperationException from reading Mapper.Configuration
                // as not yet configured; only then are the mappings set up.
                try { _ = Mapper.Configuration; }
                catch (InvalidOperationException) { MappingConfiguration.ConfigureMappings(); }
            }

            // Port 0 lets the OS choose a free port; the real address is read back from
            // _server.Urls when the settings are built.
            _server = ObservationApiServer.Program.Start("http://127.0.0.1:0");
            Server = _server.Services.GetRequiredService<ServerState>();

            var settings = Fake.Of<IObservationApiSettings>(
                ("BackendUri", _server.Urls.First()),
                ("ApiKey", Server.ApiKey),
                ("IsOnline", true),
                ("ConnectionTimeout", TimeSpan.FromMinutes(1)),
                ("ApplicationName", "Observations"),
                ("PersonalDirectory", Path.Combine(_folder, "personal")),
                ("PhotoDirectory", Path.Combine(_folder, "personal", "photos")),
                ("MaxNumberOfItemsToUpload", 2),
                ("MaxNumberOfPropertyValuesToUpload", 2),
                ("DownloadContextInformation", true));
            // Only the db folder is created here; the other folders named in the settings are not.
            Directory.CreateDirectory(Path.Combine(_folder, "db")); // the app's personal folder, always there on a device
            ApiVersions.ResetApiVersion();
            Context = new ObservationApiContext(new AndroidFileSystem(new ContextWrapper()), ObservationApiContextManager.DefaultContextId,
                Path.Combine(_folder, "db", "observations.sqlite"), Path.Combine(_folder, "db", "log.sqlite"),
                settings, Fake.Of<IAnalyticsHelper>(), Fake.Of<IGetViewType>(), null, "obs", "obs-oidc");
            // Construction fails if Register returns false; every client uses the default context
            // id, and Dispose unregisters it so the next client can register.
            Assert.True(ObservationApiContextManager.Instance.Register(Context));
        }

        /// <summary>
        /// Each call opens a new DbContext, which the caller disposes.
        /// </summary>
        public DbContext Db() => Context.DbContextFactory.Create();

        /// <summary>
        /// Single throws when zero or several seeded users have that id.
        /// </summary>
        public ServerUser ServerUser(string userId) => Server.Users.Single(u => u.UserId == userId);

        public async Task<User> SignIn(string username, string password)
        {
            var result = await Service.Signin(username, password);
            // On failure, the assert message carries the service's error text.
            Assert.True(result.User != null, "sign-in failed: " + result.ErrorMessage);
            return result.User;
        }

        /// <summary>What SynchronizePresenter runs: is-alive, upload (unless download only), download.</summary>
        public async Task<SynchronizeResult> Synchronize(string userId, bool upload = true)
        {
            // One new session id per call, shared by the upload and the download.
            var session = Guid.NewGuid().ToString();
            SynchronizeResult result = null;
            // The sync stops with a failed assert unless the backend reports itself alive.
            Assert.True((await Service.CheckIfBackendIsAlive()).IsAlive);
            if (upload)
            {
                result = await Service.Synchronize(Fake.Of<ISynchronisationDialog>(), userId, session, CancellationToken.None);
                Assert.True(result.Ok);
            }
            await Service.UpdateLocalData(Fake.Of<ISynchronisationDialog>(), userId, session, CancellationToken.None);
            // Null for a download-only run, because the upload step that sets result is skipped.
            return result;
        }

        public void Dispose()
        {
            ObservationApiContextManager.Instance.TryUnregister(Context.ContextId, out _);
            _server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_server).Dispose();
            // An IOException while deleting is ignored and leaves the temp folder behind.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }
    }
}
