/*
 * Declares the app PIN entry presenter. Digits arrive one key at a time through OnNumberKeyClick
 * and are removed with OnDeleteKeyClick. Biometrics are processed asynchronously, and
 * OnLoginAttemptFailed reports a failure together with whether biometrics were used.
 */
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IEnterAppPinPresenter
    {
        void OnCreate(IEnterAppPinView view);
        Task ProcessEnteredBiometrics();
        void OnNumberKeyClick(string enteredNumber);
        void OnDeleteKeyClick();
        void OnLoginAttemptFailed(bool isBiometricsUsedToLogin);
        void LoginAsOtherUser();
        bool IsBiometricsUsedToLogin { get; set; }
    }
}
