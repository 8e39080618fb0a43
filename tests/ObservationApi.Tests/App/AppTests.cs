using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using NORVEVIA.ObservationApi.Client.Core;
using ObservationApi.Tests.Database;
using ObservationApiServer;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The app started in the stand-in host on a fresh data folder, against a freshly seeded
    /// stand-in server on a free port of 127.0.0.1, used as a user does.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class AppTests : IDisposable
    {
        private readonly WebApplication _server = ObservationApiServer.Program.Start("http://127.0.0.1:0");
        private readonly string _data = Path.Combine(Path.GetTempPath(), "obs-app-" + Guid.NewGuid().ToString("N"));
        private Device _device;

        public AppTests()
        {
            _device = StartApp();
        }

        private Screen Screen => _device.Screen;

        private string DialogMessage => Dialog.TopDialog?.MessageText;

        /// <summary>
        /// A new start of the app process: its context of the last run is gone with that process.
        /// </summary>
        private Device StartApp()
        {
            ObservationApiContextManager.Instance.TryUnregister(ObservationApiContextManager.DefaultContextId, out _);
            return Device.Start(Assembly.Load("ObservationApp"), _data);
        }

        private void OpenAppLink(string url)
        {
            var key = _server.Services.GetRequiredService<ServerState>().ApiKey;
            _device.Open($"obsapp://settings?url={Uri.EscapeDataString(url)}&key={key}&name=Stand-in");
            _device.Main.WaitUntilIdle();
        }

        private void Configure()
        {
            OpenAppLink(_server.Urls.First());
            Screen.Button("OK");
        }

        private void SignIn(string username, string password)
        {
            Screen.Type("etxtUsername", username);
            Screen.Type("etxtPassword", password);
            Screen.Click("btnSignIn");
        }

        private string[] Rows(string listIdName)
        {
            var list = Screen.Find<ListView>(listIdName);
            return _device.Main.Invoke(() => Enumerable.Range(0, list.Count).Select(i => list.GetItemAtPosition(i).ToString()).ToArray());
        }

        [Fact]
        public void AnAppLinkGivesTheServerAndALinkWithoutHttpIsRefused()
        {
            Assert.StartsWith("No connection settings loaded.", Screen.Text("txtConnectionSettings"));

            OpenAppLink(_server.Urls.First().Replace("http://", ""));
            Assert.Equal("Invalid settings URL. Please ask for a new settings URL and try again.", DialogMessage);
            Screen.Button("OK");

            OpenAppLink(_server.Urls.First());
            Assert.Equal("Successfully configured for 'Stand-in'", DialogMessage);
            Screen.Button("OK");
            Assert.Equal(ViewStates.Visible, Screen.Find("llSignIn").Visibility);
            Assert.Equal(ViewStates.Gone, Screen.Find("txtConnectionSettings").Visibility);
        }

        [Fact]
        public void TheSeededUserSeesTheTrialsAfterTheFirstSynchronisationAndATrialsSheetsByLocation()
        {
            Configure();
            SignIn("anna", "anna-pass");
            Assert.Equal("TrialsActivity", _device.Top.GetType().Name);
            Assert.Equal(ViewStates.Visible, Screen.Find("txtNoTrials").Visibility);

            Screen.Menu("Synchronize");
            _device.Main.WaitFor(() => Rows("lvTrials").Length == 3);
            var trials = Rows("lvTrials");
            Assert.StartsWith("All sheets", trials[0]);
            Assert.StartsWith("Barley 2024", trials[1]);
            Assert.StartsWith("Wheat 2024 (2)", trials[2]);

            Screen.Row("lvTrials", 2);
            _device.Main.WaitFor(() => Screen.Render().Contains("Field B"));
            Assert.Contains("Field A", Screen.Render());
        }

        [Fact]
        public void AWrongPasswordShowsTheClientsMessage()
        {
            Configure();
            SignIn("anna", "wrong");

            Assert.Equal("Invalid username/password", Screen.Text("txtSignInError"));
            Assert.Equal("LoginActivity", _device.Top.GetType().Name);
        }

        [Fact]
        public void AfterARestartTheSingleSignOnUserIsOfferedOfflineAndSignsInWithThePin()
        {
            var key = _server.Services.GetRequiredService<ServerState>().ApiKey;
            var server = _server.Urls.First();
            _device.Open($"obsapp://settings?url={Uri.EscapeDataString(server)}&key={key}&name=Stand-in"
                + $"&authority={Uri.EscapeDataString(server + "/identity")}&c=observation-app&s=observation-app-secret");
            _device.Main.WaitUntilIdle();
            Screen.Button("OK");

            Screen.Click("btnOidcSignIn");
            _device.Main.WaitFor(() => Screen.Find("txtPinTitle") != null);
            EnterPin("123456");
            Assert.Equal("Re-enter your code to confirm", Screen.Text("txtPinInstruction"));
            EnterPin("123456");
            _device.Main.WaitFor(() => _device.Top.GetType().Name == "TrialsActivity");

            _device.Dispose();
            _device = StartApp();
            Assert.Equal(new[] { "anna" }, Rows("lvOfflineUsers"));
            Screen.Row("lvOfflineUsers", 0);
            EnterPin("123456");
            _device.Main.WaitFor(() => _device.Top.GetType().Name == "TrialsActivity");
        }

        private void EnterPin(string pin)
        {
            foreach (var digit in pin)
            {
                Screen.Click("btnPin" + digit);
            }
        }

        public void Dispose()
        {
            _device.Dispose();
            ObservationApiContextManager.Instance.TryUnregister(ObservationApiContextManager.DefaultContextId, out _);
            // The app process ends here: its loggers, which write to its data folder, go with it.
            NORVEVIA.ObservationApi.Client.Core.Logging.LogManager.LogFactory = null;
            _server.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_server).Dispose();
            // The data folder stays: Core's DbLoggerBuffer keeps the log database of the first start for the rest
            // of the process, as it would on a device, and later tests still write to it.
        }
    }
}
