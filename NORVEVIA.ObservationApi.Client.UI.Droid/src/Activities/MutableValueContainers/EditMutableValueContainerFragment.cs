/*
 * Edits the value of a single property. The editor view is a read-only view or a type looked up
 * for the property type id and created by reflection. OnAttach picks a callback, preferring the
 * parent fragment over the activity, and later steps depend on it. OnCreateView builds the views
 * and OnViewCreated places them; each OnResume loads the property's value container into the
 * editor, and each OnPause writes the edits back and asks the callback to save. When photos are
 * enabled, tapping the title switches between the value editor and a photo panel.
 */
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;
using System;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.Fragment.App;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.MutableValueContainers
{
    public class EditMutableValueContainerFragment : Fragment, ValueContainerViewBase.ICallback
    {
        private const string ArgsPropertyId = "PropertyId";
        private const string ArgsPhotosEnabled = "PhotosEnabled";

        private FrameLayout _flValueContainerView;
        /// <summary>
        /// Set in OnAttach and cleared in OnDetach; every lifecycle step between the two relies on
        /// it.
        /// </summary>
        private ICallback _callback;
        private ValueContainerViewBase _valueContainerView;
        private TextView _txtPropertyLabel;
        private PropertyPhotoView _propertyPhotoView;
        private ImageView _photoIndicatorView;
        private ImageView _expanderImageView;
        private LinearLayout _propertyFragmentTitleLinearLayout;
        private FrameLayout _photolayout;
        private IPropertyViewModel _property;

        private string PropertyId => Arguments.GetString(ArgsPropertyId);
        private bool PhotosEnabled => Arguments.GetBoolean(ArgsPhotosEnabled);
        public ObservationApiContext ObservationApiContext => ObservationApiContextManager.Instance.GetDefaultContext();

        /// <summary>
        /// Only valid after OnCreateView has created _valueContainerView.
        /// </summary>
        public View RequestsFocusInDialogView => _valueContainerView.RequestsFocusInDialogView;

        public static EditMutableValueContainerFragment Create(string propertyId, bool photosEnabled)
        {
            // Rejects both null and empty ids with ArgumentNullException.
            if (String.IsNullOrEmpty(propertyId)) throw new ArgumentNullException(nameof(propertyId));

            EditMutableValueContainerFragment fragment = new EditMutableValueContainerFragment();

            Bundle bundle = new Bundle();
            bundle.PutString(ArgsPropertyId, propertyId);
            bundle.PutBoolean(ArgsPhotosEnabled, photosEnabled);

            fragment.Arguments = bundle;

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.EditMutableValueContainerFragmentView, container, false);

            _flValueContainerView = view.FindViewById<FrameLayout>(Resource.Id.flValueContainerView);
            _photoIndicatorView = view.FindViewById<ImageView>(Resource.Id.photoIndicatorViewProperty);
            _expanderImageView = view.FindViewById<ImageView>(Resource.Id.expanderImageView);
            _propertyFragmentTitleLinearLayout =
                view.FindViewById<LinearLayout>(Resource.Id.llPropertyFragmentTitle);

            // Relies on _callback, which OnAttach assigned before the view was created.
            _property = _callback.GetProperty(PropertyId);

            _valueContainerView = GetViewForProperty(_property);
            _valueContainerView.Callback = this;

            _txtPropertyLabel = view.FindViewById<TextView>(Resource.Id.txtPropertyLabel);
            _photolayout = view.FindViewById<FrameLayout>(Resource.Id.photoLayout);
            // Gives this instance's photo container its own id in place of the id shared by every
            // inflation of the layout.
            _photolayout.Id = ViewIdGenerator.GenerateViewId();
            // The photo panel starts hidden; PropertyTitleOnClick toggles it.
            _photolayout.Visibility = ViewStates.Gone;

            SetPropertyLabel(_property);

            // The callback must return a photo view model here; a host that throws from
            // GetPhotoViewModel has to create this fragment with photos disabled.
            if (PhotosEnabled)
            {
                PhotoViewModel photoViewModel = _callback.GetPhotoViewModel(_property);
                _propertyPhotoView = new PropertyPhotoView(this.Activity, photoViewModel.UserId, photoViewModel.SheetId,
                    PropertyId, photoViewModel.PropertyValueGroupId, _callback.IsReadOnly(_property));
            }

            return view;
        }

        public override void OnDestroy()
        {
            // Undoes the Click subscription made in SetPropertyLabel, which also happens only when
            // photos are enabled.
            if (PhotosEnabled && _propertyFragmentTitleLinearLayout != null)
            {
                _propertyFragmentTitleLinearLayout.Click -= PropertyTitleOnClick;
            }

            base.OnDestroy();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Empties both containers so that each ends up holding exactly the one view added
            // below.
            _flValueContainerView.RemoveAllViews();
            _photolayout.RemoveAllViews();

            _flValueContainerView.AddView(_valueContainerView);

            if (PhotosEnabled)
            {
                _photolayout.AddView(_propertyPhotoView);
                _propertyPhotoView.CurrentItemChanged();
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Reloaded on every resume so the editor shows the callback's current container, which
            // may be null.
            MutableValueContainer mutableValueContainer = _callback.GetMutableValueContainer(PropertyId);
            _valueContainerView.InitializeForValueContainer(mutableValueContainer);
        }

        public override void OnPause()
        {
            // Edits are written back before the fragment pauses, so leaving the screen keeps them.
            UpdateValueContainer();

            base.OnPause();
        }

        /// <summary>
        /// Copies the editor's state into its container, then asks the callback to save; in
        /// EditLocationFragment that save does nothing.
        /// </summary>
        public void UpdateValueContainer()
        {
            _valueContainerView.UpdateValueContainer();
            _callback.SaveMutableValueContainers();
        }

        public override void OnAttach(Android.Content.Context context)
        {
            base.OnAttach(context);
            // The parent fragment is tried first and then the activity; if neither implements
            // ICallback, attaching fails.
            ICallback callback = this.ParentFragment as ICallback;
            if (callback != null)
            {
                _callback = callback;
            }
            else
            {
                ICallback contextCallback = context as ICallback;
                if (contextCallback != null)
                {
                    _callback = contextCallback;
                }
                else
                {
                    throw new ApplicationException(
                        "Context (activity) or ParentFragment must implement EditMutableValueContainerFragment.ICallback");
                }
            }
        }


        public override void OnDetach()
        {
            _callback = null;
            base.OnDetach();
        }

        public void ReloadPhotos()
        {
            // _propertyPhotoView exists only when photos are enabled, so this is meaningful only
            // in that case.
            _propertyPhotoView.ReloadPhotos();

            CheckHasPhoto();
        }

        private void SetPropertyLabel(IPropertyViewModel property)
        {
            _txtPropertyLabel.Text = property.Name;

            if (PhotosEnabled)
            {
                // Removed again in OnDestroy.
                _propertyFragmentTitleLinearLayout.Click += PropertyTitleOnClick;
            }
            else
            {
                _expanderImageView.Visibility = ViewStates.Gone;
                _photoIndicatorView.Visibility = ViewStates.Gone;
            }

            // Runs in both branches; without photos the indicator is already hidden, yet HasPhoto
            // is still asked.
            CheckHasPhoto();
        }

        private void PropertyTitleOnClick(object sender, EventArgs eventArgs)
        {
            // Shows exactly one of the photo panel and the value editor, and switches the expander
            // icon to match.
            if (_photolayout.Visibility == ViewStates.Gone)
            {
                _photolayout.Visibility = ViewStates.Visible;
                _valueContainerView.Visibility = ViewStates.Gone;
                _expanderImageView.SetImageResource(Resource.Drawable.ic_action_collapse);
            }
            else
            {
                _photolayout.Visibility = ViewStates.Gone;
                _valueContainerView.Visibility = ViewStates.Visible;
                _expanderImageView.SetImageResource(Resource.Drawable.ic_action_expand);
            }
        }

        public void SetScannedValue(string scannedValue)
        {
            _valueContainerView.SetScannedValue(scannedValue);
        }

        private ValueContainerViewBase GetViewForProperty(IPropertyViewModel property)
        {
            // Read-only properties always get ReadOnlyView, whatever their type id.
            if (_callback.IsReadOnly(property))
            {
                return new ReadOnlyView(this.Context, property);
            }

            string propertyTypeId = property.PropertyTypeId;
            Type viewType = this.ObservationApiContext.GetViewType.GetViewTypeForPropertyTypeId(propertyTypeId);
            if (viewType == null) throw new InvalidOperationException($"View type not found for propertytypeid: '{propertyTypeId}'");

            object newObject;
            try
            {
                 // The resolved type needs a public constructor taking (Context,
                 // IPropertyViewModel); any failure is rethrown with the type name and the
                 // original as inner exception.
                 newObject = Activator.CreateInstance(viewType, this.Context, property);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"unable to instantiate object of type: '{viewType.FullName}'", e);
            }

            // Creation succeeded, but a type not derived from ValueContainerViewBase is rejected.
            if (newObject is ValueContainerViewBase valueContainerBase) return valueContainerBase;

            throw new InvalidOperationException($"unable to cast instantiated object of type: '{viewType.FullName}' to a PropertyValueViewBase");
        }


        internal void HideKeyboard()
        {
            // The null check lets this run before the editor view exists.
            _valueContainerView?.TryHideKeyboard();
        }

        private void CheckHasPhoto()
        {
            // Guards against a call before OnCreateView has found the indicator.
            if (_photoIndicatorView == null)
            {
                return;
            }

            bool hasPhoto = _callback.HasPhoto(_property);
            _photoIndicatorView.SetImageResource(hasPhoto
                ? Resource.Drawable.obsapi_photo_indicator
                : Resource.Drawable.obsapi_photo_indicator_grey);
        }


        public string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer)
        {
            // Returns null once the fragment is detached and the callback cleared.
            return _callback?.GetValueContainerDisplayValue(property, valueContainer);
        }

        /// <summary>
        /// Implemented by the parent fragment or the activity, as resolved in OnAttach.
        /// </summary>
        public interface ICallback
        {
            MutableValueContainer GetMutableValueContainer(string propertyId);
            IPropertyViewModel GetProperty(string propertyId);
            bool IsReadOnly(IPropertyViewModel property);
            void SaveMutableValueContainers();
            string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer);
            bool HasPhoto(IPropertyViewModel property);
            PhotoViewModel GetPhotoViewModel(IPropertyViewModel property);
        }
    }
}
