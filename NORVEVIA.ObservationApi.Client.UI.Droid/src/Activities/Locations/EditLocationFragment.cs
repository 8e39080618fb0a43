/*
 * Runs the screen for editing one location's property values, handing the real work to a presenter
 * obtained from the default ObservationApiContext. OnCreate builds the presenter. OnCreateView
 * inflates the layout, embeds a MutableValueContainersListFragment child and then calls
 * Presenter.OnCreate with this fragment as its view. The fragment also serves as callback for the
 * list child and for the property edit dialog and fragment, answering their questions by asking
 * the presenter. While attached, a local broadcast receiver swaps in a new location id and tells
 * the presenter to reload.
 */
using System;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.MutableValueContainers;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations
{
    public class EditLocationFragment : Fragment, IEditLocationView, MutableValueContainersListFragment.ICallback,
        EditMutableValueContainerDialogFragment.ICallback, EditMutableValueContainerFragment.ICallback
    {
        /// <summary>
        /// Key in the Arguments bundle; unlike the other keys it is public, and its value can be
        /// rewritten later through the LocationId setter.
        /// </summary>
        public const string ArgsLocationId = "LocationId";
        private const string ArgsTrialId = "TrialId";
        private const string ArgsUserId = "UserId";
        private const string ArgsLocationOwnerId = "LocationOwnerId";
        private const string TagMutableValueContainersListFragment = "MutableValueContainersListFragment";
        private const string TagPropertyDialog = "TagPropertyDialog";
        private TextView _txtLocationOwnerName;
        private LinearLayout _llLocationOwner;
        private LinearLayout _llDividerOwnerProperties;
        private LocationUpdateReceiver _receiver;
        private EditMutableValueContainerDialogFragment _editValueContainerDialogFragment;
        /// <summary>
        /// Set when the property dialog is shown and cleared only in OnPropertyDialogClosed, so
        /// repeated taps on the list open at most one dialog.
        /// </summary>
        private bool _dialogOpened;
        private TextView _wizardTitleView;

        public string UserId => Arguments.GetString(ArgsUserId);

        public string TrialId => Arguments.GetString(ArgsTrialId);

        public string LocationId
        {
            get { return Arguments.GetString(ArgsLocationId); }
            // Writes back into Arguments, so every later read of LocationId returns the id last
            // received by broadcast.
            set { Arguments.PutString(ArgsLocationId, value); }
        }

        public string LocationOwnerId => Arguments.GetString(ArgsLocationOwnerId);

        /// <summary>
        /// Looked up by tag on each access rather than cached; it is null until OnCreateView has
        /// committed the child.
        /// </summary>
        private MutableValueContainersListFragment ValuesListFragment =>
            ChildFragmentManager.FindFragmentByTag(TagMutableValueContainersListFragment) as
                MutableValueContainersListFragment;

        public IEditLocationPresenter Presenter { get; private set; }

        /// <summary>
        /// Null until CreatePresenter has run in OnCreate.
        /// </summary>
        public IPropertyViewModel[] Properties => Presenter?.Properties;


        public static EditLocationFragment CreateInstance(string userId, string trialId, string locationOwnerId,
            string locationId)
        {
            // All four ids go into the Arguments bundle, which the properties above read back on
            // demand.
            var bundle = new Bundle();
            bundle.PutString(ArgsUserId, userId);
            bundle.PutString(ArgsTrialId, trialId);
            bundle.PutString(ArgsLocationOwnerId, locationOwnerId);
            bundle.PutString(ArgsLocationId, locationId);
            return new EditLocationFragment {Arguments = bundle};
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Must run before OnCreateView, which reads Presenter.LocationOwnerLabelText; it
            // throws when no default context exists.
            CreatePresenter();
        }


        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.EditLocationFragmentView, container, false);

            _txtLocationOwnerName = view.FindViewById<TextView>(Resource.Id.txtLocationOwnerName);
            _llLocationOwner = view.FindViewById<LinearLayout>(Resource.Id.llLocationOwner);
            _llDividerOwnerProperties = view.FindViewById<LinearLayout>(Resource.Id.llDividerOwnerProperties);

            var txtLocationOwner = view.FindViewById<TextView>(Resource.Id.txtLocationOwner);
            txtLocationOwner.Text = Presenter.LocationOwnerLabelText;
            // Blank until OnLocationPropertyValuesLoaded fills in the selected owner's display
            // name.
            _txtLocationOwnerName.Text = "";

            var transaction = ChildFragmentManager.BeginTransaction();
            var fragment = new MutableValueContainersListFragment();
            transaction.Replace(Resource.Id.frameLayout, fragment, TagMutableValueContainersListFragment);
            // CommitNow attaches the child at once, so the ValuesListFragment lookup can find it
            // once Presenter.OnCreate starts below.
            transaction.CommitNow();

            _wizardTitleView = view.FindViewById<TextView>(Resource.Id.txtTitle);
            // Called after every view field is assigned, so view callbacks such as SetWizardTitle
            // find their widgets.
            Presenter.OnCreate(this);
            UpdateLocationOwnerVisibility();
            return view;
        }


        public override void OnResume()
        {
            base.OnResume();

            // The null check stops a second registration on each resume; the receiver is
            // unregistered and cleared only in OnDetach.
            if (_receiver == null)
            {
                _receiver = new LocationUpdateReceiver(this);
                LocalBroadcastManager.GetInstance(Context)
                    .RegisterReceiver(_receiver, new IntentFilter("addsheet.location.updated"));
            }
        }

        public override void OnDetach()
        {
            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_receiver);
            _receiver = null;

            base.OnDetach();
        }


        public void OnLocationPropertyValuesLoaded()
        {
            // Passes the presenter's properties to the list, which asks back through
            // GetMutableValueContainer and GetValueContainerDisplayValue to build its display
            // texts.
            var valuesListFragment = ValuesListFragment;
            if (valuesListFragment != null)
            {
                var properties = Presenter.Properties;
                valuesListFragment.SetProperties(properties);
            }

            _txtLocationOwnerName.Text = Presenter.SelectedLocationOwnerDisplayname;
        }


        public void SetTitle(string displayName)
        {
            // The title is set only when the host is an EditLocationActivity; in any other host
            // the call does nothing.
            var activity = Context as EditLocationActivity;
            if (activity != null)
            {
                activity.SupportActionBar.Title = displayName;
            }
        }

        private void UpdateLocationOwnerVisibility()
        {
            // The owner row and its divider are hidden together when there is no location or it
            // has no owner id.
            ViewStates visibility = Presenter.Location?.LocationOwnerId == null ? ViewStates.Gone : ViewStates.Visible;
            _llLocationOwner.Visibility = visibility;
            _llDividerOwnerProperties.Visibility = visibility;
        }

        public void ShowErrorMesssage(string dialogTitle, string errorMessage)
        {
            new Android.App.AlertDialog.Builder(Context)
                .SetMessage(errorMessage)
                .SetTitle(dialogTitle)
                .SetPositiveButton("OK", (sender, args) => { /*DO NOTHING*/ }).Show();
        }

        private void CreatePresenter()
        {
            var observationApiContext = ObservationApiContextManager.Instance.GetDefaultContext();
            if (observationApiContext == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = observationApiContext.CreateEditLocationPresenter();
        }


        /// <summary>
        /// Called by the broadcast receiver: stores the new id, lets the presenter reload for it,
        /// then recomputes owner visibility for the new location.
        /// </summary>
        private void OnLocationUpdated(string locationId)
        {
            LocationId = locationId;
            Presenter.OnSelectedLocationIdUpdated();
            UpdateLocationOwnerVisibility();
        }

        public void OnPropertyDialogClosed(string propertyId)
        {
            _dialogOpened = false;
            ValuesListFragment?.RefreshValues();
        }

        public void OnPropertySelected(IPropertyViewModel property)
        {
            // A dialog is shown only when the flag is clear and no fragment with the dialog tag
            // exists; photos are disabled because this class does not support them.
            if (!_dialogOpened)
            {
                _editValueContainerDialogFragment = EditMutableValueContainerDialogFragment.CreateInstance(property.PropertyId, false);
                Fragment prev = ChildFragmentManager.FindFragmentByTag(TagPropertyDialog);
                if (prev == null)
                {
                    _dialogOpened = true;
                    _editValueContainerDialogFragment.Show(ChildFragmentManager, TagPropertyDialog);
                }
            }
        }

        public MutableValueContainer GetMutableValueContainer(string propertyId)
        {
            MutableValueContainer mutableValueContainer;
            // Returns null when the presenter holds no value for the property id.
            if (Presenter.TryGetLocationPropertyValue(propertyId, out mutableValueContainer))
            {
                return mutableValueContainer;
            }

            return null;
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property, MutableValueContainer mutableValueContainer)
        {
            return Presenter.GetValueContainerDisplayValue(property, mutableValueContainer);
        }

        public IPropertyViewModel GetProperty(string propertyId)
        {
            // Returns null for a property id that is not in the presenter's list.
            return Presenter.Properties.FirstOrDefault(p => p.PropertyId == propertyId);
        }

        public bool IsReadOnly(IPropertyViewModel property)
        {
            // Only LocationPropertyViewModel carries the read-only flag; any other view model type
            // raises an exception.
            var locationPropertyViewModel = property as LocationPropertyViewModel;
            if (locationPropertyViewModel != null)
            {
                return locationPropertyViewModel.IsReadOnly;
            }

            throw new ApplicationException("This fragment can only handle LocationPropertyViewModel");
        }

        /// <summary>
        /// Empty: the edit fragment calls this on every pause, while this screen saves only through
        /// SaveButtonClicked.
        /// </summary>
        public void SaveMutableValueContainers()
        {
        }

        public string GetValueContainerDisplayValue(IPropertyViewModel property, IValueContainer valueContainer)
        {
            // Wraps the plain container together with the property id so the presenter's
            // MutableValueContainer overload can be reused.
            var mutableValueContainer = new MutableValueContainer(valueContainer, property.PropertyId);

            return Presenter.GetValueContainerDisplayValue(property, mutableValueContainer);
        }

        /// <summary>
        /// Location properties have no photos; HasPhoto is always false and GetPhotoViewModel
        /// throws, which is why the dialog is opened with photos disabled.
        /// </summary>
        public bool HasPhoto(IPropertyViewModel property)
        {
            return false;
        }

        public PhotoViewModel GetPhotoViewModel(IPropertyViewModel property)
        {
            throw new NotSupportedException();
        }

        public bool SaveButtonClicked()
        {
            // Nothing is saved unless validation passes; the return value tells the caller whether
            // the save happened.
            if (Presenter.ValidateMutableValueContainers(this))
            {
                Presenter.SaveMutableValueContainers();
                return true;
            }
            return false;
        }

        public void SetWizardTitle(string title)
        {
            _wizardTitleView.Text = title;
        }

        /// <summary>
        /// Keeps a reference to the fragment; created in OnResume and dropped in OnDetach.
        /// </summary>
        private class LocationUpdateReceiver : BroadcastReceiver
        {
            private EditLocationFragment _fragment;

            public LocationUpdateReceiver(EditLocationFragment fragment)
            {
                _fragment = fragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // GetStringExtra yields null when the extra is missing, and that null is passed on
                // as the new location id.
                string locationId = intent.GetStringExtra("addsheet.location.updated.extra.id");
                _fragment.OnLocationUpdated(locationId);
            }
        }
    }
}
