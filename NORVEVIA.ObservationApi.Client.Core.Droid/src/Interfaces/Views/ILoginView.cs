/*
 * View contract for sign-in. Credentials and the login button state are read and written as
 * properties. The presenter drives everything else: messages, a signing-in dialog, OIDC browser
 * login, offline PIN creation and offline user lists. It ends by navigating to the full or the
 * simple sheet overview for a user id.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILoginView
    {
        string Username { get; set; }
        string Password { get; set; }

        bool IsLoginButtonEnabled { get; set; }

        void NavigateToSheetOverview(string userId);

        void NavigateToSimpleSheetOverview(string userId);

        void DisplayTemporaryMessage(string message);

        void DisplayAlert(string title, string message);

        void DisplayUnableToSignInMessage(string reasonText);

        void DisplayInvalidUsernameOrPasswordMessage();

        void ClearErrorMessage();

        void SetConnectionSettingsLoaded(bool loaded, string errorMessage);

        IDisposable ShowSigningInDialog();

        void SetUsername(string username);

        void SetRememberCheckbox(bool rememberUsername);

        void HideUserCredentialsFields();

        void PresentOidcLoginBrowser(string startUrl, string redirectUrl);

        void PresentCreateOfflinePinView(User user);

        void SetOfflineUsers(IEnumerable<User> users, string currentUserId);

        void HideOidcLogin();
    }
}
