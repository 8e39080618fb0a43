using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The settings screen, opened from the trials screen. What the user sets there is kept
    /// over a restart, except photo compression that was off only until the next session.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class SettingsTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        [Fact]
        public void SettingsSetOnTheSettingsScreenAreKeptAfterARestart()
        {
            _app.SignInAndSynchronise();
            _app.OpenSettings();
            Assert.Contains("\"" + _app.Server.Urls.First() + "\"", Entry(PreferenceKeyNames.BackendUri));

            Screen.Click(PreferenceKeyNames.ConnectionTimeout);
            Screen.Button("5 minutes");
            Screen.Click(PreferenceKeyNames.ImageCompression);
            Screen.Button("Off until next session");
            Screen.Type(PreferenceKeyNames.ScanIntentAction, "com.example.SCAN");
            Assert.EndsWith("\"Off until next session\"", Entry(PreferenceKeyNames.ImageCompression));

            // The stand-in device has no biometric sensor.
            Screen.Click(PreferenceKeyNames.UseBiometrics);
            Assert.EndsWith("[ ]", Entry(PreferenceKeyNames.UseBiometrics));

            Screen.Click(PreferenceKeyNames.WhatsNew);
            Assert.Equal(4, _app.Rows("lvTips").Length);
            Screen.Click("btnCloseTips");

            _app.Device.Dispose();
            _app.StartApp();
            _app.SignIn("anna", "anna-pass");
            _app.Device.Main.WaitFor(() => _app.Device.Top.GetType().Name == "TrialsActivity");
            _app.OpenSettings();
            Assert.EndsWith("\"5 minutes\"", Entry(PreferenceKeyNames.ConnectionTimeout));
            Assert.EndsWith("\"com.example.SCAN\"", Entry(PreferenceKeyNames.ScanIntentAction));
            Assert.EndsWith("\"Always\"", Entry(PreferenceKeyNames.ImageCompression));
            Assert.Equal(TimeSpan.FromMinutes(5), ObservationApiContextManager.Instance.GetDefaultContext().Settings.ConnectionTimeout);
        }

        /// <summary>The line of the screen that shows the preference with the key.</summary>
        private string Entry(string key)
        {
            return Screen.Render().Split('\n').Single(l => l.TrimStart().StartsWith(key + "  ", StringComparison.Ordinal));
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
