using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Sync
{
    /// <summary>
    /// Single sign-on: an app link with authority, client id and secret, LoginPresenter's
    /// OIDC sign-in against the stand-in identity server (the test plays the browser), then
    /// downloads with the Bearer token, refreshed by Core when the API refuses it.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public class OidcSignInTests
    {
        /// <summary>A fake view that also records the calls made on it.</summary>
        public class RecordingView : Fake
        {
            public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add((method.Name, args));
                return base.Invoke(method, args);
            }

            public object[] Args(string name) =>
                Calls.LastOrDefault(c => c.Name == name).Args ?? throw new Xunit.Sdk.XunitException(
                    $"{name} was not called; calls: " + string.Join(", ", Calls.Select(c => c.Name + "(" + string.Join(", ", c.Args ?? new object[0]) + ")")));
        }

        [Fact]
        public async Task OidcSignInThenDownloadWithTheBearerTokenWhichCoreRefreshes()
        {
            using var client = new SyncClient();
            var settings = client.Context.Settings;
            var oidc = client.Server.Oidc;
            string E(string s) => Uri.EscapeDataString(s);
            new AppLinkPresenter(client.Context.ContextId).OnApplinkReceived(Fake.Of<IAppLinkView>(),
                $"obs://settings?url={E(settings.BackendUri)}&key={E(settings.ApiKey)}&authority={E(settings.BackendUri + "/identity")}&c={E(oidc.ClientId)}&s={E(oidc.ClientSecret)}");
            // the app's settings say OIDC when an authority is set, and have a thumbnail folder; the fake settings are told so
            var values = (Dictionary<string, object>)typeof(Fake).GetField("_values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
            values["IsOidcLoginAvailable"] = true;
            values["ThumbnailDirectory"] = settings.PhotoDirectory + "-thumbnails";

            var view = DispatchProxy.Create<ILoginView, RecordingView>();
            var calls = (RecordingView)(object)view;
            var presenter = new LoginPresenter(client.Context.ContextId);
            await presenter.LoginButtonClick(view, false);

            // the browser: the identity server signs in at once and redirects to the app's callback
            using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            var answer = await browser.GetAsync((string)calls.Args("PresentOidcLoginBrowser")[0]);
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            await presenter.OnOidcConnectResult(view, answer.Headers.Location.ToString());
            var user = (User)calls.Args("PresentCreateOfflinePinView")[0];
            Assert.Equal(("u-anna", "anna"), (user.UserId, user.Username));
            await presenter.OnUserSetAppPinCode(view, user, "123456");

            await client.Synchronize(user.UserId, upload: false);
            var expected = client.Server.Download(client.ServerUser(user.UserId));
            using (var db = client.Db())
            {
                Assert.NotEmpty(expected.Sheets);
                Assert.Equal(expected.Sheets.Select(s => s.SheetId).OrderBy(x => x), db.GetItems<Sheet>().Select(s => s.SheetId).OrderBy(x => x));
            }

            // an access token the API refuses: Core refreshes (each time with the refresh token it got last) and retries
            var tokens = await OidcKeychain.GetUserTokens(user.UserId);
            for (var i = 0; i < 2; i++)
            {
                await OidcKeychain.SetUserTokensFromRefreshTokenResult(user.UserId, "refused", tokens.RefreshToken);
                await client.Synchronize(user.UserId, upload: false);
                var renewed = await OidcKeychain.GetUserTokens(user.UserId);
                Assert.NotEqual("refused", renewed.AccessToken);
                Assert.NotEqual(tokens.RefreshToken, renewed.RefreshToken);
                tokens = renewed;
            }
        }
    }
}
