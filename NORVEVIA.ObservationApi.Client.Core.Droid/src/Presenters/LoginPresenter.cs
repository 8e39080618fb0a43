/*
 * Drives the login screen for one context. OnResume clears the log user and the sheet-changed map,
 * then sets up the view for OIDC (offline user list, hidden credential fields) or for basic auth
 * (button enabled only when both credentials are filled). LoginButtonClick blocks reentrant clicks
 * with an Interlocked flag. It then either prepares an OIDC browser login, keeping the client and
 * authorize state that OnOidcConnectResult later needs for the redirect, or signs in with username
 * and password through the synchronization service. A successful OIDC login leads to PIN creation,
 * which OnUserSetAppPinCode stores before navigating. Offline login and offline user deletion
 * check the stored PIN first.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Analytics;
    using Communication;
    using Database;
    using Interfaces.Presenters;
    using Interfaces.Views;
    using Logging;
    using Models;
    using Oidc;

    using IdentityModel.OidcClient;

    public class LoginPresenter : PresenterBase, ILoginPresenter
    {
        /// <summary>
        /// Title and message shown by LoginButtonClick after a basic-auth sign-in call returns.
        /// </summary>
        public const string WarningBasicAuthTitle = "Outdated authentication protocol";
        public const string WarningBasicAuthMessage = "You are using an outdated protocol to log into the Quaviren App. This may cause unexpected behavior. To prevent losing data, please contact your system administrator.";

        /// <summary>
        /// 1 if the login button has been pressed and this presenter is trying to sign in
        /// </summary>
        private int _isLoginButtonClickExecuting;

        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Both fields are set by SignInUsingOidc and read by OnOidcConnectResult, so the redirect
        /// can only be processed after a login was prepared on this presenter.
        /// </summary>
        private OidcClient _oidcClient;
        private AuthorizeState _authorizationState;

        public LoginPresenter(string contextId) : base(contextId)
        {
        }
        
        public void OnResume(ILoginView view)
        {
            // Resetting the log user means log entries written on the login screen are not
            // attributed to the previously signed-in user.
            ClearCurrentLogUser();

            // Emptying the shared map keeps sheet-change flags from a previous session from
            // carrying into the next sign-in.
            ObservationApiContext.SheetIsChangedMap.Clear();
            
            Log.Debug(m =>
            {
                m(nameof(OnResume));
            });

            CheckForConnectionSettings(view);
            CheckForRememberedUsername(view);
            // With OIDC no credentials are typed, so the button is enabled at once and the offline
            // users stored locally are listed for PIN or biometric login.
            if (IsOidcLoginEnabled)
            {
                view.IsLoginButtonEnabled = true;
                view.HideUserCredentialsFields();
                GetOfflineUsers(view);
            }
            else
            {
                view.HideOidcLogin();
                CalculateIsLoginButtonEnabled(view);
            }

            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Login);
        }

        private void GetOfflineUsers(ILoginView view)
        {
            IEnumerable<User> users;
            // The database context is disposed before the view receives the users; the current
            // user id is passed so the view can mark that user.
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                users = dbContext.GetItems<User>();
            }
            view.SetOfflineUsers(users, ObservationApiContext.Settings.CurrentUserId);
        }

        public void OnUsernameChanged(ILoginView view)
        {
            CalculateIsLoginButtonEnabled(view);
        }

        public void OnPasswordChanged(ILoginView view)
        {
            CalculateIsLoginButtonEnabled(view);
        }

        /// <summary>
        /// Read from settings on every access, so both OnResume and LoginButtonClick see the
        /// current value rather than one cached at construction.
        /// </summary>
        public bool IsOidcLoginEnabled => ObservationApiContext.Settings.IsOidcLoginAvailable;

        public async Task LoginButtonClick(ILoginView view, bool rememberUsername)
        {
            Log.Debug(m =>
            {
                m("[{0}] LoginButtonClick", Thread.CurrentThread.ManagedThreadId);
            });

            // CompareExchange sets the flag from 0 to 1 atomically and returns the old value. On a
            // double tap, the first call sees 0 and proceeds, and the second sees 1 and returns
            // without signing in.
            if (Interlocked.CompareExchange(ref _isLoginButtonClickExecuting, 1, 0) == 1)
            {
                Log.Debug(m =>
                {
                    m("[{0}] LoginButtonClick - Prevented Reentrancy", Thread.CurrentThread.ManagedThreadId);
                });

                return;
            }

            try
            {
                if (IsOidcLoginEnabled)
                {
                    await SignInUsingOidc(view);
                }
                else
                {
                    await SignInUsingBasicAuth(view, rememberUsername);
                    // The outdated protocol warning appears only for the app named Quaviren and
                    // only after the basic sign-in call returns.
                    if (ObservationApiContext.Settings.ApplicationName == "Quaviren")
                    {
                        view.DisplayAlert(WarningBasicAuthTitle, WarningBasicAuthMessage);
                    }
                }

                // Runs whenever the chosen sign-in method returns without throwing. This includes
                // basic sign-in that showed an error message and OIDC login that has only opened
                // the browser.
                ObservationApiContext.GenerateConnectionDependentDirectory();
            }
            catch (Exception ex)
            {
                // The failure is logged and then rethrown, so the caller of LoginButtonClick still
                // sees the exception.
                Log.Error(e: ex, formatMessageCallback: m =>
                {
                    m("LoginButtonClick - Unable to login");
                });

                throw ex;
            }
            finally
            {
                Log.Debug(m =>
                {
                    m("[{0}] LoginButtonClick - Exit", Thread.CurrentThread.ManagedThreadId);
                });

                // Reset the field
                Interlocked.Exchange(ref _isLoginButtonClickExecuting, 0);
            }
        }

        private async Task SignInUsingOidc(ILoginView view)
        {
            try
            {
                // The OIDC options are built from the default context's settings, not from this
                // presenter's context.
                var options = await OidcClientOptionsFactory.CreateOidcClientOptions(
                    settings: ObservationApiContextManager.Instance.GetDefaultContext().Settings
                );

                _oidcClient = new OidcClient(options);
                // The returned state holds the start and redirect URLs shown in the browser. It is
                // kept in the field because ProcessResponseAsync needs the same state to validate
                // the response.
                var authorizationState = await _oidcClient.PrepareLoginAsync();
                _authorizationState = authorizationState;
                view.PresentOidcLoginBrowser(authorizationState.StartUrl, authorizationState.RedirectUri);
            }
            catch (Exception exception)
            {
                // Preparation failures are reported as a connectivity message and not rethrown, so
                // LoginButtonClick continues as if the call succeeded.
                Log.Error(e: exception, formatMessageCallback: (m) =>
                {
                    m("SignInUsingOidc - Unable to prepare login");
                });
                
                view.DisplayUnableToSignInMessage("Unable to sign in, please make sure you are connected to the internet.");
            }
        }

        private async Task ProcessLoginResult(ILoginView view, LoginResult result)
        {            
            // An error result shows the provider's error text and returns before any tokens are
            // stored.
            if (result.IsError)
            {
                view.DisplayUnableToSignInMessage(result.Error);
                return;
            }

            try
            {
                // Stores the tokens and extracts the username from the login result. The two claim
                // exceptions caught below both end in the same permissions message.
                var (userTokens, username) = await OidcKeychain.SetUserTokensFromLoginResult(result);

                GetServiceInformationResult serviceInformationResult;
                // The signing-in dialog covers only the service information update and closes when
                // the using block exits, including on exception.
                using (view.ShowSigningInDialog())
                {
                    serviceInformationResult = await ObservationApiContext.SynchronizationService.UpdateServiceInformation(userTokens.UserId);
                }

                if (serviceInformationResult.Ok)
                {
                    var user = new User()
                    {
                        UserId = userTokens.UserId,
                        Username = username
                    };

                    HandleSuccessfulOidcLogin(view, user);
                }
                else
                {
                    // Removing the tokens after a failed update leaves no stored credentials for a
                    // user who never finished signing in. Whether the removal succeeded is only
                    // logged.
                    var removeSucceeded = OidcKeychain.RemoveUserTokens(userTokens.UserId);

                    Log.Warn(m => m("Unable to update serviceinformation after sign in. Tokens removed from secure storage: {0}", removeSucceeded));
                    view.DisplayUnableToSignInMessage(serviceInformationResult.ErrorMessage);
                }
            }
            catch (SubjectClaimNotFoundException exception)
            {
                Log.Error(m => m("ProcessLoginResult - Subject claim not found"), exception);
                view.DisplayUnableToSignInMessage("Please make sure your user account has the right permissions.");
            }
            catch (UsernameClaimNotFoundException exception)
            {
                Log.Error(m => m("ProcessLoginResult - Username claim not found"), exception);
                view.DisplayUnableToSignInMessage("Please make sure your user account has the right permissions.");
            }
            catch (Exception exception)
            {
                Log.Error(e: exception, formatMessageCallback: m =>
                {
                    m("ProcessLoginResult - An exception occured while processing result");
                });

                view.DisplayUnableToSignInMessage("Something went wrong. Please try again later.");
            }

        }

        
        /// <summary>
        /// Relies on _oidcClient and _authorizationState from SignInUsingOidc. dataString is the
        /// redirect response received by the view.
        /// </summary>
        public async Task OnOidcConnectResult(ILoginView view, string dataString)
        {
            var loginResult = await _oidcClient.ProcessResponseAsync(dataString, _authorizationState);
            await ProcessLoginResult(view, loginResult);
        }

        private void HandleSuccessfulOidcLogin(ILoginView view, User user)
        {
            Log.Info(formatMessageCallback: m => { m("Signin successful using oidc."); });

            // The user is not saved to the database here. OnUserSetAppPinCode saves it once the
            // offline PIN is chosen.
            SetCurrentLogUser(user);

            view.PresentCreateOfflinePinView(user);
        }

        private async Task SignInUsingBasicAuth(ILoginView view, bool rememberUsername)
        {
            Log.Debug(m =>
            {
                m("[{0}] LoginButtonClick - Entered", Thread.CurrentThread.ManagedThreadId);
            });

            // Clears any earlier error before a new attempt.
            view.ClearErrorMessage();

            using (view.ShowSigningInDialog())
            {
                Log.Debug(m =>
                {
                    m("[{0}] LoginButtonClick - signing in with sync service", Thread.CurrentThread.ManagedThreadId);
                });

                var result = await ObservationApiContext.SynchronizationService.Signin(view.Username, view.Password);

                // A non-null User counts as success even when FailedOnline is set. In that case
                // the error is shown briefly and navigation still happens.
                if (result.User != null)
                {
                    ObservationApiContext.Settings.RememberUsername = rememberUsername;
                    // When not remembering, an empty string is stored, so
                    // CheckForRememberedUsername fills the field with "" on the next resume.
                    if(rememberUsername==true)
                    {
                        ObservationApiContext.Settings.LastUsedUsername = result.User.Username;
                    }
                    else
                    {
                        ObservationApiContext.Settings.LastUsedUsername = "";
                    }

                    if (result.FailedOnline)
                    {
                        view.DisplayTemporaryMessage(result.ErrorMessage);
                    }

                    HandleSuccessfulLogin(view, result.User);
                }
                else
                {
                    // No user means no navigation, and the entered password stays in the view.
                    view.DisplayUnableToSignInMessage(result.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can change what follows a basic-auth sign-in.
        /// </summary>
        protected virtual void HandleSuccessfulLogin(ILoginView view, User user)
        {
            Log.Info(formatMessageCallback: m => { m("Signin successful."); });

            SetCurrentLogUser(user);

            // Clear password
            view.Password = string.Empty;
                        
            NavigateToSheetOverview(view, user.UserId);
        }

        protected virtual void NavigateToSheetOverview(ILoginView view, string userId)
        {
            // The setting chooses which overview the view opens; basic, OIDC PIN, biometric and
            // offline logins all end here.
            if (ObservationApiContext.Settings.UseSimpleSheetOverview)
            {
                view.NavigateToSimpleSheetOverview(userId);
            }
            else
            {
                view.NavigateToSheetOverview(userId);
            }
        }

        private static void SetCurrentLogUser(User user)
        {
            LogManager.CurrentUser = user.Username;
        }

        private static void ClearCurrentLogUser()
        {
            LogManager.CurrentUser = null;
        }

        private void CalculateIsLoginButtonEnabled(ILoginView view)
        {
            // Both fields must contain non-whitespace text. For example, username "bob" with
            // password "  " leaves the button disabled.
            var isUserInformationSpecified = (!string.IsNullOrWhiteSpace(view.Username)) &&
                                             (!string.IsNullOrWhiteSpace(view.Password));

            view.IsLoginButtonEnabled = isUserInformationSpecified;
        }

        private void CheckForConnectionSettings(ILoginView view)
        {
            // An empty or null BackendUri makes the view show the message below instead of
            // treating settings as loaded.
            var connectionSettingsLoaded = !string.IsNullOrEmpty(ObservationApiContext.Settings.BackendUri);
            
            view.SetConnectionSettingsLoaded(
                connectionSettingsLoaded,
                errorMessage:
                    $"No connection settings loaded.\nPlease open your settings URL or scan the configuration qr code (using the scan button below) to load the connection settings.");
        }

        private void CheckForRememberedUsername(ILoginView view)
        {
            view.SetRememberCheckbox(ObservationApiContext.Settings.RememberUsername);
            var lastUsedUsername = ObservationApiContext.Settings.LastUsedUsername;

            // A null stored name is turned into "", so the view never receives null.
            if (string.IsNullOrEmpty(lastUsedUsername))
            {
                view.SetUsername("");
            }
            else
            {
                view.SetUsername(lastUsedUsername);
            }

        }
        
        public async Task OnUserSetAppPinCode(ILoginView view, User user, string enteredCode)
        {
            // The user is written locally before the PIN is stored, so it appears in the offline
            // users list afterwards.
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                dbContext.InsertOrReplace(user);
                dbContext.Commit();
            }
            
            await OidcKeychain.SetUserPincode(user.UserId, enteredCode);

            NavigateToSheetOverview(view, user.UserId); 
        }

        /// <summary>
        /// Looks up the locally stored user, sets it as the log user, navigates, and returns true;
        /// no PIN is checked here.
        /// </summary>
        public bool UserLoggedInWithBiometrics(ILoginView view, string userId)
        {
            User user = null;
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                user = dbContext.Find<User>(u => u.UserId == userId);
            }

            SetCurrentLogUser(user);
            NavigateToSheetOverview(view, userId);
            return true;
        }

        public async Task<bool> UserLoggedInOffline(ILoginView view, string userId, string enteredCode)
        {
            // A wrong PIN returns false without touching the log user or navigating.
            if(await OidcKeychain.ValidateUserPincode(userId, enteredCode))
            {
                User user = null;
                using (var dbContext = ObservationApiContext.DbContextFactory.Create())
                {
                    user = dbContext.Find<User>(u => u.UserId == userId);
                }

                SetCurrentLogUser(user);
                NavigateToSheetOverview(view, userId);
                return true;
            }

            return false;
        }

        public bool DeleteOfflineUserWithBiometrics(ILoginView view, string userId)
        {
            // After removal the offline list is reloaded so the view no longer shows the user.
            ObservationApiContext.RemoveUser(userId);
            GetOfflineUsers(view);
            return true;
        }

        public async Task<bool> DeleteOfflineUser(ILoginView view, string userId, string enteredPinCode)
        {
            // The PIN must match before the user is removed; otherwise false is returned and
            // nothing changes.
            if (await OidcKeychain.ValidateUserPincode(userId, enteredPinCode))
            {
                ObservationApiContext.RemoveUser(userId);
                GetOfflineUsers(view);
                return true;
            }

            return false;
        }
    }
}
