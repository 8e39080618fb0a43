using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Widget;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using ObservationApiServer;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The app on the stand-in device against a freshly seeded stand-in server on a free port of
    /// 127.0.0.1, with the steps a user takes before any job: the settings link, the sign-in and the
    /// first synchronisation. Tests that use it run in the DefaultContextCollection.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        public readonly WebApplication Server = ObservationApiServer.Program.Start("http://127.0.0.1:0");
        public readonly string Data = Path.Combine(Path.GetTempPath(), "obs-app-" + Guid.NewGuid().ToString("N"));

        public AppSession()
        {
            Device = StartApp();
        }

        public Device Device { get; private set; }

        public Screen Screen => Device.Screen;

        public ServerState ServerState => Server.Services.GetRequiredService<ServerState>();

        public string DialogMessage => Dialog.TopDialog?.MessageText;

        /// <summary>
        /// A new start of the app process: its context and its log buffer of the last run are gone with that process
        /// (the buffer writes what it still holds first), so the new start's log buffer writes to its own log
        /// database, the one the event log screen reads.
        /// </summary>
        public Device StartApp()
        {
            ObservationApiContextManager.Instance.TryUnregister(ObservationApiContextManager.DefaultContextId, out _);
            DbLoggerBuffer.Instance.Flush();
            typeof(DbLoggerBuffer).GetField("_initialized", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(DbLoggerBuffer.Instance, false);
            return Device = Device.Start(Assembly.Load("ObservationApp"), Data);
        }

        public void OpenAppLink(string url, string extraQuery = "")
        {
            Device.Open($"obsapp://settings?url={Uri.EscapeDataString(url)}&key={ServerState.ApiKey}&name=Stand-in{extraQuery}");
            Device.Main.WaitUntilIdle();
        }

        public void Configure()
        {
            OpenAppLink(Server.Urls.First());
            Screen.Button("OK");
        }

        public void SignIn(string username, string password)
        {
            Screen.Type("etxtUsername", username);
            Screen.Type("etxtPassword", password);
            Screen.Click("btnSignIn");
        }

        /// <summary>Settings link, sign-in as the seeded user, the tips of the first sign-in closed and the first
        /// synchronisation: the trials screen.</summary>
        public void SignInAndSynchronise(string username = "anna", string password = "anna-pass")
        {
            Configure();
            SignIn(username, password);
            Screen.Click("btnCloseTips");
            Screen.Menu("Synchronize");
            Device.Main.WaitFor(() => Rows("lvTrials").Length > 1);
        }

        /// <summary>Signed in and synchronised, the trial "Wheat 2024" opened: its sheets at Field A and Field B are listed.</summary>
        public void OpenWheatSheets()
        {
            SignInAndSynchronise();
            Screen.Row("lvTrials", 2);
            Screen.WaitFor(() => Screen.Render().Contains("Field B, final count"));
        }

        /// <summary>From the trials screen, Settings through its menu: the settings screen with its preferences.</summary>
        public void OpenSettings()
        {
            Screen.Menu("Settings");
            Device.Main.WaitFor(() => Device.Top.GetType().Name == "SettingsActivity" && Screen.Find(PreferenceKeyNames.BackendUri) != null);
        }

        public string[] Rows(string listIdName)
        {
            var list = Screen.Find<ListView>(listIdName);
            return Device.Main.Invoke(() => Enumerable.Range(0, list.Count).Select(i => list.GetItemAtPosition(i).ToString()).ToArray());
        }

        public void Dispose()
        {
            Device.Dispose();
            ObservationApiContextManager.Instance.TryUnregister(ObservationApiContextManager.DefaultContextId, out _);
            // The app process ends here: its loggers, which write to its data folder, go with it.
            NORVEVIA.ObservationApi.Client.Core.Logging.LogManager.LogFactory = null;
            Server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)Server).Dispose();
            // The data folder stays: Core's DbLoggerBuffer writes to its log database until the next start.
        }
    }
}
