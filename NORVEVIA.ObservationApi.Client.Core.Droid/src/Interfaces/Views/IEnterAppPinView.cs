/*
 * View contract for PIN entry. The action type decides whether an entered code is checked for
 * login, checked for deletion, or created and sent to a delegate. The view shows instructions,
 * errors and progress from the current PIN length.
 */
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IEnterAppPinView
    {
        EnterAppPinPresenter.AppPinAction ActionType { get; }
        void SetTitle(string title);
        void SetInstructionText(string instructionText);
        void SetErrorInstructionText(string instructionText);
        void UpdatePinDots(int currentPinLength);
        Task ValidateLoginAttemptUsingDelegate(string enteredCode);
        Task ValidateDeleteAttemptUsingDelegate(string enteredCode);
        void SendCreatedCodeToDelegate(string createdCode);
        void Close();
        void DisplayAlert(string title, string message, System.Action<bool> action);
    }
}
