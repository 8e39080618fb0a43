/*
 * Declares the login presenter. Online login runs through LoginButtonClick, which can remember the
 * username, or through an OIDC path exposed by IsOidcLoginEnabled, whose result string goes to
 * OnOidcConnectResult. Offline users are addressed by user id and are handled either with an
 * entered PIN, asynchronously, or with biometrics, synchronously. The same two options apply to
 * deleting an offline user.
 */
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface ILoginPresenter
    {
        void OnResume(ILoginView view);
        void OnUsernameChanged(ILoginView view);
        void OnPasswordChanged(ILoginView view);
        Task LoginButtonClick(ILoginView view, bool rememberUsername);
        bool IsOidcLoginEnabled { get; }
        Task OnOidcConnectResult(ILoginView view, string dataString);
        Task OnUserSetAppPinCode(ILoginView view, User user, string enteredCode);
        bool UserLoggedInWithBiometrics(ILoginView view, string userId);
        bool DeleteOfflineUserWithBiometrics(ILoginView view, string userId);
        Task<bool> UserLoggedInOffline(ILoginView view, string userId, string enteredCode);
        Task<bool> DeleteOfflineUser(ILoginView view, string userId, string enteredPinCode);
    }
}
