/*
 * Hosts a property editor fragment inside a fixed-width dialog with no title. _propertyFragment
 * must already be set when OnCreateView adds it to a frame in the dialog's layout. Its arguments
 * are read from a bundle of the shape CreateDefaultArguments builds. After the activity is
 * created, a delayed callback moves focus and the soft keyboard to the view the fragment asks for.
 * Cancelling the dialog makes the fragment update its property value.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Content;
using Android.Views.InputMethods;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class PropertyDialogFragment : DialogFragment
    {
        protected FrameLayout _propertyFragmentFrameLayout;

        /// <summary>
        /// Must be non-null before OnCreateView, the delayed focus callback and OnCancel run,
        /// because they use it without a null check.
        /// </summary>
        protected PropertyFragment _propertyFragment;

        protected const string ParameterUserId = "UserId";
        protected const string ParameterSheetId = "SheetId";
        protected const string ParameterItemId = "ItemId";
        protected const string ParameterPropertyId = "PropertyId";

        /// <summary>
        /// These read from Arguments, so they only hold values when the fragment was given a bundle
        /// like the one CreateDefaultArguments builds. A missing key reads as null.
        /// </summary>
        protected string UserId
        {
            get { return Arguments.GetString(ParameterUserId); }
        }

        protected string SheetId
        {
            get { return Arguments.GetString(ParameterSheetId); }
        }

        public string ItemId 
        {
            get { return Arguments.GetString(ParameterItemId); }
        }

        public string PropertyId
        {
            get { return Arguments.GetString(ParameterPropertyId); }
        }

        protected static Bundle CreateDefaultArguments(string userId, string sheetId, string propertyId, string itemId)
        {
            Bundle arguments = new Bundle();

            arguments.PutString(ParameterUserId, userId);
            arguments.PutString(ParameterSheetId, sheetId);
            arguments.PutString(ParameterPropertyId, propertyId);
            arguments.PutString(ParameterItemId, itemId);

            return arguments;
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.PropertyViewFragmentDialog, container, false);

            _propertyFragmentFrameLayout = view.FindViewById<FrameLayout>(Resource.Id.flPropertyFragment);

            // On Lollipop and later, margins on the frame are cleared when its layout params are
            // RelativeLayout params. Other param types are left unchanged.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var layoutParams = _propertyFragmentFrameLayout.LayoutParameters as RelativeLayout.LayoutParams;
                if (layoutParams != null)
                {
                    layoutParams.SetMargins(0, 0, 0, 0);
                    _propertyFragmentFrameLayout.LayoutParameters = layoutParams;
                }
            }

            // The editor is added through ChildFragmentManager, so it is a child of this dialog
            // fragment.
            FragmentTransaction fragTrans = ChildFragmentManager.BeginTransaction();

            fragTrans.Add(_propertyFragmentFrameLayout.Id, _propertyFragment);
            fragTrans.SetTransition(FragmentTransaction.TransitNone);
            fragTrans.Commit();

            return view;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Passing Theme back in keeps the current dialog theme and removes only the title.
            SetStyle((int)Android.App.DialogFragmentStyle.NoTitle, Theme);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Width is a fixed 320 dp converted to pixels, and height matches the parent.
            var dialogWidth = (int)DpConverter.DpToPixels(320);
            Dialog.Window.SetLayout(dialogWidth, ViewGroup.LayoutParams.MatchParent);

            // Back and outside touches cancel the dialog, and that leads to OnCancel updating the
            // value.
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }

        public override void Show(FragmentManager manager, string tag)
        {
            // Do not open a new PropertyDialogFragment if it's already visible. 
            // Happens when the user clicks multiple times on the ListView property
            // while the dialog is loading its children and taking some time.
            // That's why this method is overridden.
            var f = manager.FindFragmentByTag(tag);
            // This check only works when callers pass the same tag each time.
            if (f != null)
            {
                return;
            }
            base.Show(manager, tag);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Runs 100 ms later, when the fragment may already be detached; the Activity check
            // covers that case.
            new Handler().PostDelayed(() =>
            {
                var focusinDialogView = _propertyFragment.RequestsFocusInDialogView;
                if (focusinDialogView != null && Activity != null)
                {
                    focusinDialogView.RequestFocus();

                    // "input_method" is the system service name for the InputMethodManager.
                    var imm = (InputMethodManager)Activity.GetSystemService("input_method");

                    imm.ShowSoftInput(focusinDialogView, ShowFlags.Implicit);
                }
            }, 100);
        }

        public void UpdateHasPhotoIndicator()
        {
            // Only fragments with photos enabled refresh their indicator.
            if (_propertyFragment != null && _propertyFragment.PhotosEnabled)
            {
                _propertyFragment.CheckHasPhoto();
            }
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // Runs after the dialog is cancelled by back or an outside touch, so the fragment
            // updates its property value at that point.
            _propertyFragment.UpdatePropertyValue();
        }
    }
}
