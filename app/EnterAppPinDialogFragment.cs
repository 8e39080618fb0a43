/*
 * Runs the PIN keypad dialog for a single action and user, both taken from its Arguments bundle.
 * Button clicks go to the presenter, which drives the dialog back through the IEnterAppPinView
 * methods. Those methods post every view change to the UI thread. To check or store a code, the
 * dialog passes it to the hosting activity through ICallback. It closes when the callback
 * succeeds. On a failure it reports back to the presenter, so the user can try again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using AlertDialog = Android.App.AlertDialog;

namespace ObservationApp
{
    /// <summary>
    /// The PIN screen, shown over the sign-in screen: creates the PIN for offline sign-in, or
    /// takes it to sign in or to remove an offline user. The code goes to the sign-in screen
    /// (ICallback), whose presenter checks and stores it.
    /// </summary>
    public class EnterAppPinDialogFragment : DialogFragment, IEnterAppPinView
    {
        /// <summary>
        /// Keys into the Arguments bundle. Android restores that bundle when it recreates the
        /// fragment, so the action and user survive recreation.
        /// </summary>
        private const string ArgumentAction = "Action";
        private const string ArgumentUserId = "UserId";

        /// <summary>
        /// The six dots shown for the entered digits. UpdatePinDots fills the first
        /// currentPinLength of them, so a length of 3 fills dots 1 to 3 and leaves 4 to 6 empty.
        /// </summary>
        private static readonly int[] DotIds =
        {
            Resource.Id.pinDot1, Resource.Id.pinDot2, Resource.Id.pinDot3,
            Resource.Id.pinDot4, Resource.Id.pinDot5, Resource.Id.pinDot6
        };

        /// <summary>
        /// Each button's index is its digit (btnPin0 is at index 0), and the loop in OnCreateView
        /// relies on that to map button i to digit i.
        /// </summary>
        private static readonly int[] DigitButtonIds =
        {
            Resource.Id.btnPin0, Resource.Id.btnPin1, Resource.Id.btnPin2, Resource.Id.btnPin3, Resource.Id.btnPin4,
            Resource.Id.btnPin5, Resource.Id.btnPin6, Resource.Id.btnPin7, Resource.Id.btnPin8, Resource.Id.btnPin9
        };

        private IEnterAppPinPresenter _presenter;
        private TextView _txtTitle;
        private TextView _txtInstruction;
        private AppPinDotView[] _dots;

        public interface ICallback
        {
            Task OnPinCreated(string pinCode);

            /// <summary>
            /// True when the PIN is the user's and the user is signed in.
            /// </summary>
            Task<bool> OnPinEnteredForLogin(string userId, string pinCode);

            /// <summary>
            /// True when the PIN is the user's and the user is removed.
            /// </summary>
            Task<bool> OnPinEnteredForDelete(string userId, string pinCode);
        }

        public EnterAppPinPresenter.AppPinAction ActionType => (EnterAppPinPresenter.AppPinAction)Arguments.GetInt(ArgumentAction);

        private string UserId => Arguments.GetString(ArgumentUserId);

        /// <summary>
        /// Use this factory rather than the constructor, so that the action and user travel in
        /// Arguments.
        /// </summary>
        public static EnterAppPinDialogFragment Create(EnterAppPinPresenter.AppPinAction action, string userId)
        {
            var arguments = new Bundle();
            arguments.PutInt(ArgumentAction, (int)action);
            arguments.PutString(ArgumentUserId, userId);
            return new EnterAppPinDialogFragment { Arguments = arguments };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The presenter is created here, before OnCreateView wires the buttons to it.
            _presenter = ObservationApiContextManager.Instance.GetDefaultContext().CreateEnterAppPinPresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.EnterAppPinView, container, false);

            _txtTitle = view.FindViewById<TextView>(Resource.Id.txtPinTitle);
            _txtInstruction = view.FindViewById<TextView>(Resource.Id.txtPinInstruction);
            _dots = DotIds.Select(id => view.FindViewById<AppPinDotView>(id)).ToArray();

            for (var digit = 0; digit < DigitButtonIds.Length; digit++)
            {
                // A local is declared per iteration so that each click handler captures its own
                // digit. Capturing the loop variable instead would make every button send "10".
                var digitText = digit.ToString();
                view.FindViewById(DigitButtonIds[digit]).Click += (sender, e) => _presenter.OnNumberKeyClick(digitText);
            }

            view.FindViewById(Resource.Id.btnPinDelete).Click += (sender, e) => _presenter.OnDeleteKeyClick();
            view.FindViewById(Resource.Id.btnPinOtherUser).Click += (sender, e) => _presenter.LoginAsOtherUser();

            // Called only after the fields are bound, so any view call the presenter makes during
            // OnCreate finds them set.
            _presenter.OnCreate(this);
            return view;
        }

        public void SetTitle(string title)
        {
            // Posted with RunOnUiThread, so these view methods can be called from any thread.
            Activity.RunOnUiThread(() => _txtTitle.Text = title);
        }

        public void SetInstructionText(string instructionText)
        {
            Activity.RunOnUiThread(() => _txtInstruction.Text = instructionText);
        }

        /// <summary>
        /// An error is shown in the same text view as the normal instruction.
        /// </summary>
        public void SetErrorInstructionText(string instructionText)
        {
            SetInstructionText(instructionText);
        }

        public void UpdatePinDots(int currentPinLength)
        {
            Activity.RunOnUiThread(() =>
            {
                for (var i = 0; i < _dots.Length; i++)
                {
                    _dots[i].SetDotFilled(i < currentPinLength);
                }
            });
        }

        public async Task ValidateLoginAttemptUsingDelegate(string enteredCode)
        {
            // The hosting activity must implement ICallback; otherwise the cast throws.
            // LoginActivity implements it.
            await ValidateUsingDelegate(((ICallback)Activity).OnPinEnteredForLogin(UserId, enteredCode));
        }

        public async Task ValidateDeleteAttemptUsingDelegate(string enteredCode)
        {
            await ValidateUsingDelegate(((ICallback)Activity).OnPinEnteredForDelete(UserId, enteredCode));
        }

        /// <summary>
        /// A wrong PIN keeps the screen open for another try.
        /// </summary>
        private async Task ValidateUsingDelegate(Task<bool> validation)
        {
            if (await validation)
            {
                Close();
            }
            else
            {
                // Passes along the presenter's own flag for whether biometrics were used, so the
                // presenter can handle that failure differently.
                _presenter.OnLoginAttemptFailed(_presenter.IsBiometricsUsedToLogin);
            }
        }

        /// <summary>
        /// The callback is taken before closing, since a closed fragment has no activity.
        /// </summary>
        public void SendCreatedCodeToDelegate(string createdCode)
        {
            var callback = (ICallback)Activity;
            Close();
            // The task is discarded and not awaited, so its outcome is not seen here.
            _ = callback.OnPinCreated(createdCode);
        }

        public void Close()
        {
            Activity.RunOnUiThread(Dismiss);
        }

        public void DisplayAlert(string title, string message, Action<bool> action)
        {
            // SetCancelable(false) means the dialog cannot be dismissed without an answer. Yes
            // calls the action with true and No calls it with false.
            Activity.RunOnUiThread(() => new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton("Yes", (sender, e) => action(true))
                .SetNegativeButton("No", (sender, e) => action(false))
                .Show());
        }
    }
}
