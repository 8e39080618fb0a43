/*
 * Handles an app link, such as one from a scanned QR code, that carries backend settings.
 * OnApplinkReceived checks the link's scheme, copies its query parameters into properties and
 * fields, validates the backend URL, and compares the result with the stored settings. A first
 * configuration is saved at once. A link for the same backend only updates the authorization
 * values. A link for a different backend only raises a warning. SaveNewAppLinkSettings and
 * RemoveAllDataAndSaveNewSettings use the values from the last parsed link, so OnApplinkReceived
 * must run before them.
 */
using System;
using System.Web;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Oidc;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class AppLinkPresenter : PresenterBase, IAppLinkPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Hold the "c" and "s" query values from the last parsed link; they reach the keychain
        /// only through SaveNewAppLinkSettings or the authorization-change branch.
        /// </summary>
        private string _clientId;
        private string _secret;

        public string Url { get; private set; }

        public string ApiKey { get; private set; }

        public string Name { get; private set; }

        public string AuthorityUrl { get; private set; }

        public AppLinkPresenter(string contextId) : base(contextId)
        {

        }

        public void OnApplinkReceived(IAppLinkView view, string applink)
        {
            try
            {
                // A malformed string makes the Uri constructor throw UriFormatException, which is
                // caught below and shown with the same message as a wrong scheme.
                var appLinkUri = new Uri(applink);

                var expectedScheme = ObservationApiContext.AppLinkScheme;
                if (appLinkUri.Scheme != expectedScheme)
                {
                    view.ShowInvalidUriError("The scanned qr code does not contain settings for this app");
                    return;
                }
                Url = HttpUtility.ParseQueryString(appLinkUri.Query).Get("url");
                AuthorityUrl = HttpUtility.ParseQueryString(appLinkUri.Query).Get("authority");
                _clientId = HttpUtility.ParseQueryString(appLinkUri.Query).Get("c");
                _secret = HttpUtility.ParseQueryString(appLinkUri.Query).Get("s");
                ApiKey = HttpUtility.ParseQueryString(appLinkUri.Query).Get("key");
                Name = HttpUtility.ParseQueryString(appLinkUri.Query).Get("name");

                // The properties are already assigned when validation runs, so a rejected URL
                // stays in Url, but nothing is persisted.
                if (!IsValidBackendUri(view, Url))
                {
                    return;
                }

                var currentApiKey = ObservationApiContext.Settings.ApiKey;
                var currentBackendUri = ObservationApiContext.Settings.BackendUri;
                var currentAuthority = ObservationApiContext.Settings.AuthorityUrl;
                // Result blocks until each keychain read completes.
                var currentClientId = OidcKeychain.GetClientId().Result;
                var currentSecret = OidcKeychain.GetClientSecret().Result;

                // With no stored backend the app counts as unconfigured, so the new settings are
                // saved without any warning.
                if (string.IsNullOrEmpty(currentBackendUri))
                {

                    SaveNewAppLinkSettings(view);
                }
                else if (currentApiKey == ApiKey && currentBackendUri == Url)
                {
                    // An equal API key and backend URL count as the same configuration, even when
                    // the authority or client credentials differ; those are checked separately
                    // below.
                    var alreadyConfigMessage = "You already configured this app with the same settings";
                    if (!string.IsNullOrEmpty(Name))
                    {
                        alreadyConfigMessage = $"{alreadyConfigMessage} for '{Name}'";
                    }

                    // If any one of authority, client id or secret differs, all three are written.
                    // The API key and URL already match.
                    if (currentAuthority != AuthorityUrl || currentSecret != _secret || currentClientId != _clientId)
                    {
                        ObservationApiContext.Settings.AuthorityUrl = AuthorityUrl;
                        OidcKeychain.SetClientId(_clientId);
                        OidcKeychain.SetClientSecret(_secret);
                        alreadyConfigMessage = $"{alreadyConfigMessage}\n Only authorization has been changed";
                    }
                    view.ShowAlreadyConfiguredDialog(alreadyConfigMessage);
                }
                else
                {
                    // A different key or backend reaches this branch, which only shows a warning
                    // and saves nothing.
                    var message = "You are about to change the endpoint address. Please, synchronize the data before changing the ‘Endpoint address’";
                    if (!string.IsNullOrEmpty(Name))
                    {
                        message = $"You are about to change the endpoint address for '{Name}'. Please, synchronize the data before changing the ‘Endpoint address’";
                    }
                    view.ShowWarningDialog(message);
                }
            }
            catch (UriFormatException)
            {
                view.ShowInvalidUriError("The scanned qr code does not contain settings for this app");
            }
        }

        /// <summary>
        /// The view saves its settings first, then the client id and secret are stored; the success
        /// text includes Name when one was given.
        /// </summary>
        private void SaveNewAppLinkSettings(IAppLinkView view)
        {
            view.SaveNewSettings();
            OidcKeychain.SetClientId(_clientId);
            OidcKeychain.SetClientSecret(_secret);
            var successMessage = "Successfully configured";
            if (!string.IsNullOrEmpty(Name))
            {
                successMessage = $"{successMessage} for '{Name}'";
            }
            view.ShowSuccessDialog(successMessage);
        }

        /// <summary>
        /// Only an ApplicationException from UriValidator is turned into a false result with an
        /// error shown; any other exception propagates to the caller.
        /// </summary>
        public bool IsValidBackendUri(IAppLinkView view, string uriString)
        {
            try
            {
                UriValidator.Validate(uriString);
            }
            catch (ApplicationException e)
            {
                Log.Error(m => m("Invalid applink backend uri {0} - {1}", uriString, e.Message));
                view.ShowInvalidUriError($"Invalid settings URL. Please ask for a new settings URL and try again.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The backup is made outside the try, so a backup failure propagates without the error
        /// dialog. Settings are saved only after both deletions succeed. On failure the error is
        /// logged and shown, then rethrown.
        /// </summary>
        public void RemoveAllDataAndSaveNewSettings(IAppLinkView view)
        {
            ObservationApiContext.CreateDatabaseBackupZip();
            try
            {
                ObservationApiContext.FileSystem.DeleteFile(ObservationApiContext.DatabasePath);
                ObservationApiContext.FileSystem.DeleteDirectoryRecursive(ObservationApiContext.Settings.PhotoDirectory);
                SaveNewAppLinkSettings(view);
            }
            catch (Exception e)
            {
                Log.Error(m => m("The database could not be deleted"), e);
                view.ShowError("The database could not be deleted. Please try again later");
                throw;
            }
        }

        /// <summary>
        /// Clears the current user, makes sure the app directories exist, and upgrades the database
        /// before login starts.
        /// </summary>
        public void BeforeStartLogin()
        {
            ObservationApiContext.Settings.ClearCurrentUser();
            ObservationApiContext.EnsureAllAppDirectoriesExist();
            ObservationApiContext.UpgradeDatabase();
        }
    }
}
