/*
 * Hosts one EditMutableValueContainerFragment as a child inside a dialog, handing it the property
 * id and photo flag stored in the arguments bundle. The dialog also relays every callback request
 * from the child to an owner chosen at attach time, checking the parent fragment first and the
 * activity second. When the view is created, a layout is inflated and the child is added under a
 * tag unless one already exists. After a short delay, a view exposed by the child gets focus and
 * the soft keyboard. When the dialog is cancelled, the child updates its value container and the
 * owner is then told which property was closed.
 */
using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using Fragment = AndroidX.Fragment.App.Fragment;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;


namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.MutableValueContainers
{
    public class EditMutableValueContainerDialogFragment : DialogFragment, EditMutableValueContainerFragment.ICallback
    {
        #region private members

        private FrameLayout _propertyFragmentFrameLayout;
        /// <summary>
        /// Both values are read from Arguments on each access, so they survive recreation; they
        /// depend on CreateInstance having set the bundle.
        /// </summary>
        private string PropertyId => Arguments.GetString(ArgsPropertyId);

        private bool PhotosEnabled => Arguments.GetBoolean(ArgsPhotosEnabled);
        
        /// <summary>
        /// The child is looked up by tag on each access instead of being cached, so after
        /// recreation it resolves to the child the child manager restored; it is null until the
        /// child is added.
        /// </summary>
        private EditMutableValueContainerFragment EditMutableValueContainerFragment =>
            ChildFragmentManager.FindFragmentByTag(TagEditMutableValueContainerFragment) as EditMutableValueContainerFragment;
        private const string TagEditMutableValueContainerFragment = "TagEditMutableValueContainerFragment";
        private const string ArgsPropertyId = "ArgsPropertyId";
        private const string ArgsPhotosEnabled = "ArgsPhotosEnabled";

        private ICallback _callback;

        #endregion

        #region public methods

        public static EditMutableValueContainerDialogFragment CreateInstance(string propertyId, bool photosEnabled)
        {
            var bundle = new Bundle();
            bundle.PutString(ArgsPropertyId, propertyId);
            bundle.PutBoolean(ArgsPhotosEnabled, photosEnabled);
            var fragment = new EditMutableValueContainerDialogFragment() {Arguments = bundle};
            return fragment;
        }
        
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState)
        {
            var v = inflater.Inflate(Resource.Layout.PropertyViewFragmentDialog, container, false);

            _propertyFragmentFrameLayout = v.FindViewById<FrameLayout>(Resource.Id.flPropertyFragment);
            
            // From Lollipop on, the frame's margins are zeroed, but only when its parameters are
            // RelativeLayout params; assigning LayoutParameters back makes the view apply the
            // change.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var fragmentParams = _propertyFragmentFrameLayout.LayoutParameters as RelativeLayout.LayoutParams;
                if (fragmentParams != null)
                {
                    fragmentParams.SetMargins(0, 0, 0, 0);
                    _propertyFragmentFrameLayout.LayoutParameters = fragmentParams;
                }
            }

            // The child is added only when none with the tag exists; after a configuration change
            // the child manager restores the old one, and adding again would stack a second copy.
            if (EditMutableValueContainerFragment == null)
            {
                var fragment = EditMutableValueContainerFragment.Create(PropertyId, PhotosEnabled);
                
                var transaction = ChildFragmentManager.BeginTransaction();
                transaction.Add(_propertyFragmentFrameLayout.Id, fragment, TagEditMutableValueContainerFragment);
                transaction.SetTransition((int) FragmentTransit.None);
                transaction.Commit();
            }
            
            return v;
        }
        
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Applied in OnCreate so the no-title style is in place before the dialog is built.
            SetStyle((int)DialogFragmentStyle.NoTitle, Theme);
        }

        public override void OnStart()
        {
            base.OnStart();
            // The width is fixed at 320 dp converted to pixels and the height fills the screen;
            // this is set in OnStart because the dialog window exists by then.
            var width = (int) DpConverter.DpToPixels(320);

            Dialog.Window.SetLayout(width, ViewGroup.LayoutParams.MatchParent);
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }

        public override void Show(FragmentManager manager, string tag)
        {
            // Showing is skipped when the manager already holds a fragment with the same tag, so
            // repeated calls open only one dialog.
            if (manager.FindFragmentByTag(tag) == null )
            {
                base.Show(manager, tag);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Focus and keyboard wait 100 ms so the child's view is in place; the guard drops the
            // action if the fragment was detached in the meantime.
            new Handler().PostDelayed(()=>{
                if (Activity == null || !IsAdded) return;
                var requestsFocusInDialogView = EditMutableValueContainerFragment?.RequestsFocusInDialogView;
                if (requestsFocusInDialogView != null)
                {
                    requestsFocusInDialogView.RequestFocus();
                    var imm = (InputMethodManager)Activity.GetSystemService(Android.Content.Context.InputMethodService);
                    imm.ShowSoftInput(requestsFocusInDialogView, ShowFlags.Implicit);
                }
                
            }, 100);
        }
        
        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);

            // A parent fragment implementing ICallback takes priority over the activity; if
            // neither implements it, attaching fails with an exception.
            if (ParentFragment != null)
            {
                if (ParentFragment is ICallback callback)
                {
                    _callback = callback;
                    return;
                }
            }

            if (context is ICallback callback1)
            {
                _callback = callback1;
                return;
            }

            throw new ApplicationException("Context (activity) or ParentFragment should implement EditMutableValueContainerDialogFragment.ICallback");
        }


        public override void OnCancel(Android.Content.IDialogInterface dialog)
        {
            base.OnCancel(dialog);

            // The child updates its value container before the owner is notified, so the owner
            // sees the edited values when it handles the close; this runs on cancel only, such as
            // back or an outside touch.
            EditMutableValueContainerFragment.UpdateValueContainer();
            _callback?.OnPropertyDialogClosed(PropertyId);
        }

        public void ReloadPhotos()
        {
            EditMutableValueContainerFragment.ReloadPhotos();
        }
        #endregion

        #region EditMutableValueContainerFragment.ICallback methods
        /// <summary>
        /// Extends the child's callback so a single owner serves both, with this dialog forwarding
        /// the child's calls.
        /// </summary>
        public interface ICallback : EditMutableValueContainerFragment.ICallback
        {
            void OnPropertyDialogClosed(string propertyId);
        }

        /// <summary>
        /// These forwarders return null, or false for booleans, when no owner is set; _callback is
        /// assigned only in OnAttach.
        /// </summary>
        public MutableValueContainer GetMutableValueContainer(string propertyId)
        {
            return _callback?.GetMutableValueContainer(propertyId);
        }

        public IPropertyViewModel GetProperty(string propertyId)
        {
            return _callback?.GetProperty(propertyId);
        }

        public bool IsReadOnly(IPropertyViewModel property)
        {
            return _callback?.IsReadOnly(property) ?? false;
        }

        public void SaveMutableValueContainers()
        {
            _callback?.SaveMutableValueContainers();
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer)
        {
            return _callback?.GetValueContainerDisplayValue(property, valueContainer);
        }

        public bool HasPhoto(IPropertyViewModel property)
        {
            return _callback?.HasPhoto(property) ?? false;
        }

        public PhotoViewModel GetPhotoViewModel(IPropertyViewModel property)
        {
            return _callback?.GetPhotoViewModel(property);
        }

        /// <summary>
        /// Like ReloadPhotos, this goes straight to the child, so it requires the child to have
        /// been added in OnCreateView.
        /// </summary>
        public void SetScannedValue(string scannedValue)
        {
            EditMutableValueContainerFragment.SetScannedValue(scannedValue);
        }
        #endregion
    }
}
