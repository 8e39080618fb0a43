/*
 * Signs in on an app configured with no earlier session and reads the tips list shown over the
 * trials screen, then closes it. It then disposes the device and starts the app again to show that
 * the list does not come back. The tips are checked by count, and the first and the last by their
 * opening text.
 */
using System;
using Android.App;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// The tips of Core's tips-default.json, shown over the trials screen once: after the first
    /// sign-in, and not again after a restart.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class TipsTests : IDisposable
    {
        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        [Fact]
        public void TheTipsAreShownAfterTheFirstSignInAndNotAgainAfterARestart()
        {
            _app.Configure();
            _app.SignIn("anna", "anna-pass");

            var tips = _app.Rows("lvTips");
            Assert.Equal(4, tips.Length);
            Assert.StartsWith("Synchronise your sheets\nUse Synchronize in the sheet list", tips[0]);
            Assert.StartsWith("See all values at once", tips[3]);

            Screen.Click("btnCloseTips");
            // Closing removes the dialog as well as the list.
            Assert.Null(Dialog.TopDialog);
            Assert.Null(Screen.Find("lvTips"));

            // Disposing the device and starting the app again acts as a restart, and the tips
            // having been shown must outlast it.
            _app.Device.Dispose();
            _app.StartApp();
            _app.SignIn("anna", "anna-pass");
            _app.Device.Main.WaitFor(() => _app.Device.Top.GetType().Name == "TrialsActivity");
            Assert.Null(Screen.Find("lvTips"));
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
