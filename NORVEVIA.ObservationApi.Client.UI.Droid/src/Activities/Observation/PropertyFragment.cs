/*
 * Shows one sheet property of the current observation item: a label, a value editor and an
 * optional photo panel. The fragment's identity comes from the Arguments bundle built by
 * NewInstance, and the presenter comes from the hosting Context, which must implement
 * IHasObservationPresenter. OnCreateView builds the views and works out the photo flag, which it
 * writes back into Arguments. OnViewCreated then attaches those views and loads the value for the
 * current item. While the fragment is resumed, two local broadcast receivers, filtered by property
 * type, reload the value when the item changes or write edits back; OnPause writes edits back and
 * unregisters them.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation {
    public partial class PropertyFragment : Fragment, IPropertyView, IObservationViewPagerCallback,
        ValueContainerViewBase.ICallback {
        /// <summary>
        /// Action names for local broadcasts. Senders put IntentExtraPropertyType in the intent so
        /// that only fragments whose PropertyType equals that extra react.
        /// </summary>
        public const string IntentOnCurrentItemChanged = "local_intent_OnCurrentItemChanged";
        public const string IntentUpdatePropertyValue = "local_intent_UpdatePropertyValue";
        public const string IntentExtraPropertyType = "local_intent_extra_PropertyType";

        /// <summary>
        /// Keys into the Arguments bundle; the getters below read these, so the bundle must be set
        /// before any of them is used.
        /// </summary>
        private const string ParameterUserId = "UserId";
        private const string ParameterSheetId = "SheetId";
        private const string ParameterPropertyId = "PropertyId";
        private const string ParameterPropertyValueGroupId = "PropertyValueGroupId";
        private const string ParameterIsDefault = "IsDefault";
        private const string ParameterPropertyType = "PropertyType";
        private const string ParameterPhotosEnabled = "PhotosEnabled";

        /// <summary>
        /// Value editor built in OnCreateView; it stays null until then, which is why several
        /// members below use null checks or null-conditional access.
        /// </summary>
        private ValueContainerViewBase _propertyValueView;
        private TextView _propertyLabel;
        private IObservationViewPagerCallback _viewPagerCallback;
        private LinearLayout _titleBackgroundView;

        private FrameLayout _propertyValueLayout;
        private LinearLayout _propertyFragmentTitleLinearLayout;

        private FrameLayout _photolayout;

        private PropertyPhotoView _propertyPhotoView;

        private ImageView _photoIndicatorView;

        private ImageView _expanderImageView;

        /// <summary>
        /// Non-null only between RegisterReceivers and UnregisterReceivers, that is while the
        /// fragment is resumed.
        /// </summary>
        private OnCurrentItemChangedReceiver _onCurrentItemChangedReceiver;
        private UpdatePropertyValueReceiver _updatePropertyValueReceiver;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private string UserId {
            get { return Arguments.GetString(ParameterUserId); }
        }

        private string SheetId {
            get { return Arguments.GetString(ParameterSheetId); }
        }

        private string PropertyValueGroupId {
            get { return Arguments.GetString(ParameterPropertyValueGroupId); }
        }

        /// <summary>
        /// Defaults to true when the key is absent. OnCreateView writes the computed flag, so from
        /// then on this returns that flag rather than the default.
        /// </summary>
        public bool PhotosEnabled {
            get { return Arguments.GetBoolean(ParameterPhotosEnabled, true); }
        }

        public string PropertyId {
            get { return Arguments.GetString(ParameterPropertyId); }
        }

        /// <summary>
        /// Returns -1 when no type was supplied; it is compared with the
        /// PropertyFragmentPropertyType constants and with the broadcast extra.
        /// </summary>
        public int PropertyType {
            get { return Arguments.GetInt(ParameterPropertyType, -1); }
        }

        /// <summary>
        /// Looked up again from the host on every access. It throws ApplicationException when the
        /// fragment has no Context or the host lacks IHasObservationPresenter, so it must not be
        /// used while detached.
        /// </summary>
        public IObservationPresenterBase Presenter {
            get {
                if (Context == null)
                    throw new ApplicationException("Context is null");

                var observationActivity = Context as IHasObservationPresenter;
                if (observationActivity == null)
                    throw new ApplicationException("Context does not implement IHasObservationPresenter");

                return observationActivity.ObservationPresenterBase;
            }
        }

        /// <summary>
        /// Same host checks and exceptions as Presenter, but returns the host's
        /// ObservationPresenter.
        /// </summary>
        public IObservationPresenter ObservationPresenter {
            get {
                if (Context == null)
                    throw new ApplicationException("Context is null");

                var observationActivity = Context as IHasObservationPresenter;
                if (observationActivity == null)
                    throw new ApplicationException("Context does not implement IHasObservationPresenter");

                return observationActivity.ObservationPresenter;
            }
        }

        public ObservationApiContext ObservationApiContext {
            get { return ObservationApiContextManager.Instance.GetDefaultContext(); }
        }

        /// <summary>
        /// Asks the presenter to redraw the list entry for this fragment's own PropertyId.
        /// </summary>
        private void OnPhotoAdded(string propertyId)
        {
            ObservationPresenter?.RefreshPropertyListItem(PropertyId);
        }
        public ValueContainerViewBase PropertyValueView {
            get { return _propertyValueView; }
        }

        public IPropertyPhotoView PropertyPhotoView {
            get { return _propertyPhotoView; }
        }

        public IObservationViewPagerCallback ViewPagerCallback {
            get { return _viewPagerCallback; }
            set { _viewPagerCallback = value; }
        }

        /// <summary>
        /// Null before OnCreateView, or when the value view exposes no view that wants focus.
        /// </summary>
        public View RequestsFocusInDialogView {
            get { return _propertyValueView?.RequestsFocusInDialogView; }
        }
        /// <summary>
        /// Builds the Arguments bundle that every getter above reads; Android restores fragment
        /// arguments when it re-creates the fragment. PhotosEnabled is not stored here because
        /// OnCreateView derives it from the property.
        /// </summary>
        public static PropertyFragment NewInstance(string userId, string sheetId, string propertyId, string propertyValueGroupId, int propertyType) {
            var bundle = new Bundle();
            bundle.PutString(ParameterUserId, userId);
            bundle.PutString(ParameterSheetId, sheetId);
            bundle.PutString(ParameterPropertyId, propertyId);
            bundle.PutString(ParameterPropertyValueGroupId, propertyValueGroupId);
            bundle.PutInt(ParameterPropertyType, propertyType);

            var propertyFragment = new PropertyFragment {Arguments = bundle};

            return propertyFragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
            Bundle savedInstanceState) {
            Log.Debug(m => m("OnCreateView: {0}", Handle));
            var propertyView = inflater.Inflate(Resource.Layout.PropertyView, container, false);

            _titleBackgroundView = propertyView.FindViewById<LinearLayout>(Resource.Id.titleBackgroundView);
            // The title highlight starts invisible; FlashTitle animates its alpha.
            _titleBackgroundView.Alpha = 0f;

            _photoIndicatorView = propertyView.FindViewById<ImageView>(Resource.Id.photoIndicatorViewProperty);
            _expanderImageView =
                propertyView.FindViewById<ImageView>(Resource.Id.expanderImageView);
            _propertyFragmentTitleLinearLayout =
                propertyView.FindViewById<LinearLayout>(Resource.Id.llPropertyFragmentTitle);

            _propertyValueLayout = propertyView.FindViewById<FrameLayout>(Resource.Id.propertyValue);
            // Gives each inflated copy its own generated id instead of the layout's shared id, so
            // several of these fragments in one hierarchy do not end up with duplicate view ids.
            _propertyValueLayout.Id = ViewIdGenerator.GenerateViewId();

            _photolayout = propertyView.FindViewById<FrameLayout>(Resource.Id.photoLayout);
            _photolayout.Id = ViewIdGenerator.GenerateViewId();
            // The photo panel stays hidden until the title is tapped (see PropertyTitleOnClick).
            _photolayout.Visibility = ViewStates.Gone;

            var property = Presenter.GetProperty(PropertyId);
            var isReadOnly = IsReadOnly(property);
            var photosEnabled = ArePhotosEnabled(property);
            // Must be written before SetPropertyLabel and OnViewCreated, which read
            // PropertyHandling through the PhotosEnabled getter; otherwise they would see the
            // default of true.
            Arguments.PutBoolean(ParameterPhotosEnabled, photosEnabled);

            SetPropertyLabel(propertyView, property);

            _propertyValueView = GetViewForProperty(property);
            _propertyValueView.Callback = this;
            _propertyValueView.ViewPagerCallback = this;

            // When photos are disabled, _propertyPhotoView stays null. OnViewCreated and
            // OnCurrentItemChanged only touch it under PhotosEnabled.
            if (photosEnabled) {
                _propertyPhotoView = new PropertyPhotoView(Activity, UserId, SheetId,
                    PropertyId, PropertyValueGroupId, isReadOnly);
            }
            return propertyView;
        }
        /// <summary>
        /// Default properties never show photos. Item properties use PhotosAvailableItems, and any
        /// other type, including -1, uses PhotosAvailableSubitems; a null flag means enabled.
        /// Example: an item property with PhotosAvailableItems null gives true, and with false
        /// gives false.
        /// </summary>
        private bool ArePhotosEnabled(SheetPropertyView property)
        {
            if (PropertyType==PropertyFragmentPropertyType.DefaultProperty)
            { return false; }
            else if (PropertyType==PropertyFragmentPropertyType.ItemProperty)
            { //top
                return (property.PhotosAvailableItems.HasValue == false
                            ? true
                            : property.PhotosAvailableItems.Value);

            }
            else
            { //subitem
                return property.PhotosAvailableSubitems.HasValue == false
                            ? true
                            : property.PhotosAvailableSubitems.Value;


            }

        }

        /// <summary>
        /// Reloads the value with a null first-property id, so no focus or keyboard is requested,
        /// then starts listening for broadcasts.
        /// </summary>
        public override void OnResume() {
            base.OnResume();
            OnCurrentItemChanged(null);
            RegisterReceivers();
        }

        /// <summary>
        /// Edits are written back only when the fragment's level matches the current item. That
        /// means an item property while a top item is selected, or a subitem property while a
        /// subitem is selected. Because &amp;&amp; binds tighter than ||, the
        /// SelectedListViewSheetItem check applies only to the first pair. A subitem fragment
        /// paused while a parent item is current is skipped.
        /// </summary>
        public override void OnPause() {
            if (Presenter != null && Presenter.SelectedListViewSheetItem != null)
            {
                try {
                    bool isTopItem = Presenter.IsCurrentItemParentItem();
                    if (Presenter.SelectedListViewSheetItem != null && PropertyType == PropertyFragmentPropertyType.ItemProperty && isTopItem || PropertyType == PropertyFragmentPropertyType.SubitemProperty && !isTopItem)
                    {
                        UpdatePropertyValue();
                    }
                }
                catch (ApplicationException ex)
                {
                    // An ApplicationException raised inside the try is logged, and the receivers
                    // are still unregistered below.
                    Log.Error(m => m("Exception in OnPause. There is no selected item - {0}", ex.Message), ex);
                }
            }
            
            UnregisterReceivers();

            base.OnPause();
        }

        private void RegisterReceivers() {
            // Clearing any earlier registration first means a repeated call does not leave two
            // receivers delivering the same broadcast.
            UnregisterReceivers();

            // Each receiver keeps the PropertyType read at registration and ignores broadcasts
            // meant for another type.
            _onCurrentItemChangedReceiver = new OnCurrentItemChangedReceiver(PropertyType);
            _onCurrentItemChangedReceiver.CurrentItemChanged += OnCurrentItemChanged;
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_onCurrentItemChangedReceiver,
                new IntentFilter(IntentOnCurrentItemChanged));

            _updatePropertyValueReceiver = new UpdatePropertyValueReceiver(PropertyType);
            _updatePropertyValueReceiver.UpdatePropertyValue += UpdatePropertyValue;
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_updatePropertyValueReceiver,
                new IntentFilter(IntentUpdatePropertyValue));
        }

        private void UnregisterReceivers() {
            if (_onCurrentItemChangedReceiver != null) {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_onCurrentItemChangedReceiver);
                _onCurrentItemChangedReceiver = null;
            }
            if (_updatePropertyValueReceiver != null) {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_updatePropertyValueReceiver);
                _updatePropertyValueReceiver = null;
            }
        }

        /// <summary>
        /// Fades the highlight in and out over 1500 ms using keyframes 0, 1, 1 and 0, which
        /// ValueAnimator spaces evenly: about 500 ms rising, 500 ms held and 500 ms falling. The
        /// border background is cleared while the animation runs and restored when it ends.
        /// </summary>
        public void FlashTitle()
        {
            var animator = ValueAnimator.OfFloat(0f, 1f, 1f, 0f);
            animator.SetDuration(1500);
            animator.Update += (sender, args) =>
            {
                var value = (float)args.Animation.AnimatedValue;
                _titleBackgroundView.Alpha = value;
            };
            animator.AnimationStart += (sender, args) =>
            {
                _propertyFragmentTitleLinearLayout.SetBackgroundColor(Color.Transparent);
            };
            animator.AnimationEnd += (sender, args) =>
            {
                _propertyFragmentTitleLinearLayout.SetBackgroundResource(Resource.Drawable.observation_property_label_border_normal);
            };

            animator.Start();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState) {
            Log.Debug(m => m("OnViewCreated: {0}", Handle));
            base.OnViewCreated(view, savedInstanceState);

            // Both containers are cleared before the views from OnCreateView are added, so a view
            // that is already attached is not added a second time.
            using (Log.TimedDebugLog(ms => $"OnViewCreated - added property value and photo views in {ms} ms")) {
                _propertyValueLayout.RemoveAllViews();
                _photolayout.RemoveAllViews();

                _propertyValueLayout.AddView(_propertyValueView);
                // With no current item, or no value for this property, the editor is added but
                // left uninitialised until OnCurrentItemChanged supplies a container.
                var container = GetMutableValueContainerForCurrentItem();
                if (container != null) {
                    _propertyValueView.InitializeForValueContainer(container);
                }

                // By now PhotosEnabled holds the value written in OnCreateView, which is the same
                // condition under which _propertyPhotoView was created.
                if (PhotosEnabled) {
                    _photolayout.AddView(_propertyPhotoView);
                    _propertyPhotoView.CurrentItemChanged();
                }
            }
            
            CheckHasPhoto();
        }

        /// <summary>
        /// Pushes the editor's contents into its value container. Called from OnPause and from the
        /// update broadcast; it does nothing before the value view exists.
        /// </summary>
        public void UpdatePropertyValue() {
            PropertyValueView?.UpdateValueContainer();
        }

        public void ShowErrorMessageToUser(string message) {
            new AlertDialog.Builder(Activity).SetMessage(message).SetTitle("Error")
                .SetPositiveButton("OK", (sender, args) => { })
                .Show();
        }

        private void SetPropertyLabel(View propertyView, SheetPropertyView property) {
            _propertyLabel = propertyView.FindViewById<TextView>(Resource.Id.propertyLabel);
            _propertyLabel.Text = Presenter.GetPropertyName(property);
            
            // The title toggles the photo panel only when photos are enabled. Otherwise the
            // expander and photo indicator are hidden, so the title cannot be tapped to reveal
            // photos.
            if (PhotosEnabled)
            {
                _propertyFragmentTitleLinearLayout.Click += PropertyTitleOnClick;
            }
            else
            {
                _expanderImageView.Visibility = ViewStates.Gone;
                _photoIndicatorView.Visibility = ViewStates.Gone;
            }
            CheckHasPhoto();
        }

        /// <summary>
        /// Returns early before OnCreateView has found the indicator. It shows the coloured icon
        /// when the presenter has at least one photo for this property and the grey one otherwise.
        /// </summary>
        public void CheckHasPhoto() {
            if (_photoIndicatorView == null) {
                return;
            }
            _photoIndicatorView.SetImageResource(PropertyHasPhoto()
                ? Resource.Drawable.obsapi_photo_indicator
                : Resource.Drawable.obsapi_photo_indicator_grey);
        }

        private bool PropertyHasPhoto() {
            return Presenter.GetPhotosForProperty(PropertyId).Any();
        }

        /// <summary>
        /// Clears focus through the pager first so an open keyboard edit ends. It then swaps which
        /// of the photo and value panels is visible and flips the expander icon to match.
        /// </summary>
        private void PropertyTitleOnClick(object sender, EventArgs eventArgs) {
            _viewPagerCallback?.UnfocusFocusedView();

            if (_photolayout.Visibility == ViewStates.Gone) {
                _photolayout.Visibility = ViewStates.Visible;
                _propertyValueLayout.Visibility = ViewStates.Gone;

                _expanderImageView.SetImageResource(Resource.Drawable.ic_action_collapse);
            }
            else {
                _photolayout.Visibility = ViewStates.Gone;
                _propertyValueLayout.Visibility = ViewStates.Visible;

                _expanderImageView.SetImageResource(Resource.Drawable.ic_action_expand);
            }
        }

        /// <summary>
        /// Item properties use IsReadOnlyItems, and every other type, default properties included,
        /// uses IsReadOnlySubitems; a null flag means editable.
        /// </summary>
        private bool IsReadOnly(SheetPropertyView property) {
            if (PropertyType == PropertyFragmentPropertyType.ItemProperty) {
                return property.IsReadOnlyItems ?? false;
            }

            return property.IsReadOnlySubitems ?? false;
        }

        /// <summary>
        /// Called on resume with null and by the item-changed broadcast. It rebinds the editor to
        /// the new item's value container and refreshes the photo panel and indicator. When
        /// firstPropertyId equals this PropertyId, it also moves focus and the keyboard to this
        /// editor.
        /// </summary>
        public void OnCurrentItemChanged(string firstPropertyId) {
            Log.Debug(m => m("OnCurrentItemChanged"));

            if (_propertyValueView != null) {
                var container = GetMutableValueContainerForCurrentItem();

                if (container != null) {
                    _propertyValueView.InitializeForValueContainer(container);
                    if (!string.IsNullOrEmpty(firstPropertyId) && PropertyId == firstPropertyId) {
                        RequestFocusForFocusView();
                    }
                }
            }

            if (PhotosEnabled && _propertyPhotoView != null) {
                _propertyPhotoView.CurrentItemChanged();
                CheckHasPhoto();
            }
        }

        /// <summary>
        /// Returns null either when no item is selected or when the presenter has no value for this
        /// property on that item; callers skip initialisation in both cases.
        /// </summary>
        private MutableValueContainer GetMutableValueContainerForCurrentItem() {
            var itemId = Presenter.CurrentItemId;
            if (itemId == null) {
                Log.Debug(m => m("GetMutableValueContainerForCurrentItem - current item not set"));
                return null;
            }

            if (Presenter.TryGetPropertyValue(itemId, PropertyId, out var container))
                return container;

            return null;
        }

        /// <summary>
        /// Passes this fragment, not the given child, up to the pager, so the pager sees the
        /// property fragment as the source.
        /// </summary>
        public void EditTextFieldClicked(Fragment child, View focused) {
            _viewPagerCallback?.EditTextFieldClicked(this, focused);
        }

        public void UnfocusFocusedView() {
            _viewPagerCallback?.UnfocusFocusedView();
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property,
            IValueContainer valueContainer) {
            return Presenter.GetValueContainerDisplayValue(property, valueContainer);
        }

        /// <summary>
        /// GPS updates start only when every requested permission was granted and the editor is a
        /// GpsView. The request code is not checked.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
            [GeneratedEnum] Android.Content.PM.Permission[] grantResults) {
            if (grantResults.All(r => r == Android.Content.PM.Permission.Granted)) {
                if (_propertyValueView is GpsView gpsView)
                    gpsView.StartUpdatingLocations();
            }
        }

        /// <summary>
        /// Turns the item-changed broadcast into a C# event. It fires only for the matching action
        /// and when the intent's property type equals the captured type; a missing extra reads as
        /// -1. The optional "FirstPropertyId" extra may be null.
        /// </summary>
        private class OnCurrentItemChangedReceiver : BroadcastReceiver {
            public delegate void OnCurrentItemChangedDelegate(string firstPropertyId);
            private int _propertyType;

            public OnCurrentItemChangedReceiver(int propertyType) {
                _propertyType = propertyType;
            }

            public event OnCurrentItemChangedDelegate CurrentItemChanged;

            public override void OnReceive(Context context, Intent intent) {
                if (intent.Action == IntentOnCurrentItemChanged) {
                    var propertyType = intent.GetIntExtra(IntentExtraPropertyType, -1);
                    var firstPropertyId = intent.GetStringExtra("FirstPropertyId");
                    if (CurrentItemChanged != null && propertyType == _propertyType)
                        CurrentItemChanged(firstPropertyId);
                }
            }
        }

        /// <summary>
        /// Same filtering as OnCurrentItemChangedReceiver, but it raises a parameterless event that
        /// writes edits back.
        /// </summary>
        private class UpdatePropertyValueReceiver : BroadcastReceiver
        {
            public delegate void UpdatePropertyValueDelegate();
            private int _propertyType;

            public UpdatePropertyValueReceiver(int propertyType)
            {
                _propertyType = propertyType;
            }

            public event UpdatePropertyValueDelegate UpdatePropertyValue;

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == IntentUpdatePropertyValue) {
                    var propertyType = intent.GetIntExtra(IntentExtraPropertyType, -1);
                    if (UpdatePropertyValue != null && propertyType == _propertyType)
                        UpdatePropertyValue();
                }
            }
        }

        /// <summary>
        /// The order matters: release the previously focused view, focus this editor's view, show
        /// the soft keyboard implicitly, then tell the pager which field is being edited. Nothing
        /// happens when the editor exposes no focus view.
        /// </summary>
        private void RequestFocusForFocusView()
        {
            if (RequestsFocusInDialogView != null)
            {
                UnfocusFocusedView();

                RequestsFocusInDialogView.RequestFocus();

                var inputMethodManager = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
                inputMethodManager.ShowSoftInput(RequestsFocusInDialogView, ShowFlags.Implicit);

                EditTextFieldClicked(this, RequestsFocusInDialogView);
            }
        }

    }
}
