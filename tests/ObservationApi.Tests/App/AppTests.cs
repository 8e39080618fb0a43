/*
 * Drives the app as a user through its first steps: the settings link (refused without a scheme,
 * accepted, then reported as unchanged), the sign-in with a right and a wrong password, the first
 * synchronisation, and single sign-on with a PIN that still works after a restart. xUnit makes a
 * new instance per test, so each test gets its own AppSession, disposed in Dispose.
 */
using System;
using System.Linq;
using Android.Views;
using ObservationApi.Tests.Database;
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
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        private string Server => _app.Server.Urls.First();

        [Fact]
        public void AnAppLinkGivesTheServerAndALinkWithoutHttpIsRefused()
        {
            Assert.StartsWith("No connection settings loaded.", Screen.Text("txtConnectionSettings"));

            _app.OpenAppLink(Server.Replace("http://", ""));
            Assert.Equal("Invalid settings URL. Please ask for a new settings URL and try again.", _app.DialogMessage);
            Screen.Button("OK");

            _app.OpenAppLink(Server);
            Assert.Equal("Successfully configured for 'Stand-in'", _app.DialogMessage);
            Screen.Button("OK");
            // Once configured, the sign-in area replaces the connection-settings text.
            Assert.Equal(ViewStates.Visible, Screen.Find("llSignIn").Visibility);
            Assert.Equal(ViewStates.Gone, Screen.Find("txtConnectionSettings").Visibility);
        }

        [Fact]
        public void TheSameSettingsLinkAgainChangesNothing()
        {
            _app.Configure();
            // Configure already applied this link and closed its dialog, so the second one, with
            // the same URL and key, gets the already-configured message.
            _app.OpenAppLink(Server);
            Assert.Equal("You already configured this app with the same settings for 'Stand-in'", _app.DialogMessage);
        }

        [Fact]
        public void TheSeededUserSeesTheTrialsAfterTheFirstSynchronisationAndATrialsSheetsByLocation()
        {
            _app.Configure();
            // Signed in but not yet synchronised, the trials screen shows its no-trials text.
            _app.SignIn("anna", "anna-pass");
            Assert.Equal("TrialsActivity", _app.Device.Top.GetType().Name);
            Assert.Equal(ViewStates.Visible, Screen.Find("txtNoTrials").Visibility);

            Screen.Menu("Synchronize");
            // Row 0 is the All sheets entry, so the trials follow from index 1 and Wheat 2024 is
            // at index 2, the row tapped below.
            var trials = _app.Rows("lvTrials");
            Assert.StartsWith("All sheets", trials[0]);
            Assert.StartsWith("Barley 2024", trials[1]);
            Assert.StartsWith("Wheat 2024 (2)", trials[2]);

            Screen.Row("lvTrials", 2);
            // The sheets appear after the tap, so the test waits for Field B before it checks
            // Field A in a new render.
            _app.Device.Main.WaitFor(() => Screen.Render().Contains("Field B"));
            Assert.Contains("Field A", Screen.Render());
        }

        [Fact]
        public void AWrongPasswordShowsTheClientsMessage()
        {
            _app.Configure();
            _app.SignIn("anna", "wrong");

            Assert.Equal("Invalid username/password", Screen.Text("txtSignInError"));
            Assert.Equal("LoginActivity", _app.Device.Top.GetType().Name);
        }

        [Fact]
        public void AfterARestartTheSingleSignOnUserIsOfferedOfflineAndSignsInWithThePin()
        {
            // The authority, the server's /identity path escaped for the query, with the client id
            // in c and the secret in s, makes this a single sign-on setup whose screen offers
            // btnOidcSignIn.
            _app.OpenAppLink(Server, $"&authority={Uri.EscapeDataString(Server + "/identity")}&c=observation-app&s=observation-app-secret");
            Screen.Button("OK");

            Screen.Click("btnOidcSignIn");
            _app.Device.Main.WaitFor(() => Screen.Find("txtPinTitle") != null);
            // A new PIN is entered twice: after the first entry the screen asks for it again to
            // confirm.
            EnterPin("123456");
            Assert.Equal("Re-enter your code to confirm", Screen.Text("txtPinInstruction"));
            EnterPin("123456");
            _app.Device.Main.WaitFor(() => _app.Device.Top.GetType().Name == "TrialsActivity");

            // Disposing the device and starting the app again on the same data folder is a
            // restart; the PIN user is then listed for offline sign-in.
            _app.Device.Dispose();
            _app.StartApp();
            Assert.Equal(new[] { "anna" }, _app.Rows("lvOfflineUsers"));
            Screen.Row("lvOfflineUsers", 0);
            EnterPin("123456");
            _app.Device.Main.WaitFor(() => _app.Device.Top.GetType().Name == "TrialsActivity");
        }

        /// <summary>
        /// Presses one key per character, so "123456" clicks btnPin1 up to btnPin6.
        /// </summary>
        private void EnterPin(string pin)
        {
            foreach (var digit in pin)
            {
                Screen.Click("btnPin" + digit);
            }
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
