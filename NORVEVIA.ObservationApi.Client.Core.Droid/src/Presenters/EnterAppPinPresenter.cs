/*
 * Drives a six-digit PIN pad used to create a code, log in or confirm a user delete. Digits from
 * OnNumberKeyClick go into the first-entry buffer, or into the repeat buffer once creation has
 * moved to its confirmation step. When the active buffer reaches six digits,
 * ProcessEnteredPasscode acts on the view's ActionType. Creation asks for the code twice and
 * compares the two entries, while login and delete pass the code to the view's validation
 * delegates. A one-time prompt may first ask whether to use fingerprint or face login.
 */
using System;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Biometrics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Plugin.Fingerprint.Abstractions;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class EnterAppPinPresenter : PresenterBase, IEnterAppPinPresenter
    {
        /// <summary>
        /// Number of digits in a full code, and the number of dots the view can fill.
        /// </summary>
        private const int PasscodeLength = 6;
        /// <summary>
        /// False while the first code is typed and true only during the create flow's confirmation
        /// entry. It selects which buffer receives digits and whose length the dots show.
        /// </summary>
        private bool _isRepeatCodeActivated;
        /// <summary>
        /// First entry; null before the first digit and after a failed login or a mismatch reset.
        /// </summary>
        private string _enteredCode;
        private string _repeatedCode;
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private IEnterAppPinView _view;
        /// <summary>
        /// Read from the view's ActionType; any value other than Create or Delete is handled as
        /// Login.
        /// </summary>
        public enum AppPinAction
        {
            Create,
            Login,
            Delete
        }

        public bool IsBiometricsUsedToLogin { get; set; }
        private string UseBiometricsTitle = "Biometrics";
        private string UseBiometricsFingerMessage = "Use your fingerprint to login in the future?";
        private string UseBiometricsFaceMessage = "Use face id to login in the future?";

        public EnterAppPinPresenter(string contextId) : base(contextId)
        {
            IsBiometricsUsedToLogin = false;
        }

        public void OnCreate(IEnterAppPinView view)
        {
            _view = view;
            if (_view.ActionType == AppPinAction.Create)
            {
                _view.SetTitle("Create code");
                _view.SetInstructionText("Create a pin code to sign in");
            }
            else if (_view.ActionType == AppPinAction.Delete)
            {
                _view.SetTitle("Delete user");
                _view.SetInstructionText("Enter code to confirm delete");
            }
            else
            {
                _view.SetTitle("Login");
                _view.SetInstructionText("Enter code");
            }
        }

        public void OnNumberKeyClick(string enteredNumber)
        {
            // Example: in create mode, once six digits fill the first entry the flag flips, so the
            // seventh tap starts the repeat buffer.
            if (!_isRepeatCodeActivated)
            {
                int enteredCodeLength = _enteredCode?.Length ?? 0;
                // Digits beyond six are not appended.
                if (enteredCodeLength < PasscodeLength)
                {
                    if (_enteredCode == null)
                    {
                        _enteredCode = $"{enteredNumber}";
                    }
                    else
                    {
                        _enteredCode += enteredNumber;
                    }
                }

                // _enteredCode cannot be null here, because the branch above set it whenever it
                // was shorter than six.
                if (_enteredCode.Length == PasscodeLength)
                {
                    ProcessEnteredPasscode();
                }
            }
            else
            {
                int enteredCodeLength = _repeatedCode?.Length ?? 0;
                if (enteredCodeLength < PasscodeLength)
                {
                    if (_repeatedCode == null)
                    {
                        _repeatedCode = $"{enteredNumber}";
                    }
                    else
                    {
                        _repeatedCode += enteredNumber;
                    }
                }

                if (_repeatedCode.Length == PasscodeLength)
                {
                    ProcessEnteredPasscode();
                }
            }

            UpdatePinDots();
        }

        /// <summary>
        /// Acts on a full six-digit code. OnNumberKeyClick does not await this task, so the view's
        /// validation carries on after the key click has returned.
        /// </summary>
        private async Task ProcessEnteredPasscode()
        {
            UpdatePinDots();

            if (_view.ActionType == AppPinAction.Create)
            {
                if (!_isRepeatCodeActivated)
                {
                    PrepareRepeatCode();
                }
                else
                {
                    CompleteCreateCodeAction();
                }
            }
            else if (_view.ActionType == AppPinAction.Delete)
            {
                await _view.ValidateDeleteAttemptUsingDelegate(_enteredCode);
            }
            else
            {
                // True at first only if the biometrics prompt has never been shown; it is then
                // narrowed to whether the device supports biometrics.
                bool hasBiometrics = !ObservationApiContext.Settings.HasUseBiometricsDialogBeShown;
                if (hasBiometrics)
                {
                    hasBiometrics = await BiometricsHelper.HasBiometrics();
                }
                if (hasBiometrics)
                {
                    // The login is then validated from SaveBiometricsChoice once the user answers,
                    // not here.
                    UseBiometrics(await BiometricsHelper.GetAuthenticationtype());
                    // Recorded once the prompt is shown, so later logins go straight to
                    // validation.
                    ObservationApiContext.Settings.HasUseBiometricsDialogBeShown = true;
                }
                else
                {
                    Log.Info(message => message("Passcode for login entered, send to delegate using view for validation"));
                    await _view.ValidateLoginAttemptUsingDelegate(_enteredCode);
                }
            }
        }

        /// <summary>
        /// Used for fingerprint or face login: fills all dots and passes the first-entry buffer,
        /// whatever it holds, to the delete or login delegate.
        /// </summary>
        public async Task ProcessEnteredBiometrics()
        {
            UpdatePinDotsForBiometrics();

            Log.Info(message => message("Biometrics used for login, send to delegate using view for validation"));

            if (_view.ActionType == AppPinAction.Delete)
            {
                await _view.ValidateDeleteAttemptUsingDelegate(_enteredCode);
            }
            else
            {
                await _view.ValidateLoginAttemptUsingDelegate(_enteredCode);
            }
        }

        /// <summary>
        /// Runs when the repeat buffer is full. Matching codes go either to the biometrics prompt,
        /// whose answer sends the code on, or straight to the view. A mismatch clears both buffers
        /// and returns to the first entry; for example, 123456 followed by 123457 shows the error
        /// over an empty pad.
        /// </summary>
        private async void CompleteCreateCodeAction()
        {
            Log.Info(message => message("Complete code create action"));

            if (_enteredCode == _repeatedCode)
            {
                Log.Info(message => message("Codes match, send to delegate using view"));

                bool hasBiometrics = await BiometricsHelper.HasBiometrics();
                if (hasBiometrics)
                {
                    UseBiometrics(await BiometricsHelper.GetAuthenticationtype());
                    ObservationApiContext.Settings.HasUseBiometricsDialogBeShown = true;
                }
                else
                {
                    _view.SendCreatedCodeToDelegate(_enteredCode);
                }
            }
            else
            {
                Log.Info(message => message("Codes don't match, show error and reset view"));

                _view.SetErrorInstructionText("Entered codes did not match. Create a pin code.");
                _isRepeatCodeActivated = false;
                _repeatedCode = null;
                _enteredCode = null;
                UpdatePinDots();
            }
        }

        private void UseBiometrics(AuthenticationType biometricsResult)
        {
            // Any authentication type other than fingerprint gets the face message.
            string message = biometricsResult == AuthenticationType.Fingerprint ? UseBiometricsFingerMessage : UseBiometricsFaceMessage;

            _view.DisplayAlert(UseBiometricsTitle, message, SaveBiometricsChoice);
        }

        /// <summary>
        /// Callback for the alert's answer: it stores the choice and then continues the flow that
        /// raised the prompt. During creation the repeat flag is still set, so the new code is
        /// sent; on login the flag is false, so the code is validated.
        /// </summary>
        private async void SaveBiometricsChoice(bool choice)
        {
            ObservationApiContext.Settings.UseBiometrics = choice;

            if (_isRepeatCodeActivated)
            {
                _view.SendCreatedCodeToDelegate(_enteredCode);
            }
            else
            {
                await _view.ValidateLoginAttemptUsingDelegate(_enteredCode);
            }
        }

        /// <summary>
        /// The repeat buffer is cleared so that leftover digits cannot count toward the
        /// confirmation.
        /// </summary>
        private void PrepareRepeatCode()
        {
            Log.Info(message => message("Prepare repeat pin code"));

            _view.SetInstructionText("Re-enter your code to confirm");
            _repeatedCode = null;
            _isRepeatCodeActivated = true;
            UpdatePinDots();
        }

        /// <summary>
        /// Removes the last digit from the active buffer; an empty buffer is left unchanged.
        /// </summary>
        public void OnDeleteKeyClick()
        {
            if (_isRepeatCodeActivated && !string.IsNullOrEmpty(_repeatedCode))
            {
                _repeatedCode = _repeatedCode.Remove(_repeatedCode.Length - 1);
            }
            else if (!_isRepeatCodeActivated && !string.IsNullOrEmpty(_enteredCode))
            {
                _enteredCode = _enteredCode.Remove(_enteredCode.Length - 1);
            }
            UpdatePinDots();
        }

        /// <summary>
        /// Only the first-entry buffer is cleared, so the whole code must be retyped; a failed
        /// biometric login shows no error text.
        /// </summary>
        public void OnLoginAttemptFailed(bool isBiometricsUsedToLogin)
        {
            if (!isBiometricsUsedToLogin)
            {
                _view.SetErrorInstructionText("Invalid code, please try again");
            }
            _enteredCode = null;
            UpdatePinDots();
        }

        public void LoginAsOtherUser()
        {
            // The current user is cleared before the view closes.
            ObservationApiContext.Settings.ClearCurrentUser();
            _view.Close();
        }

        private void UpdatePinDots()
        {
            // Counts the digits in the buffer that is in use, treating null as zero.
            int enteredCodeLength = _isRepeatCodeActivated ? _repeatedCode?.Length ?? 0 : _enteredCode?.Length ?? 0;
            _view.UpdatePinDots(enteredCodeLength);
        }

        private void UpdatePinDotsForBiometrics()
        {
            _view.UpdatePinDots(PasscodeLength);
        }
    }
}
