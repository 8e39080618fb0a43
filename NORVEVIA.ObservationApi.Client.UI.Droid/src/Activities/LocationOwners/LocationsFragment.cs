/*
 * Lets the user pick a location from a searchable list and passes the pick to the hosting
 * AddSheetWizardActivity, reusing the location owner list layout. OnCreate builds the presenter
 * from the default context, and OnCreateView hands this fragment to the presenter as its view.
 * SetLocations rebuilds the adapter from the locations it receives. A local broadcast receiver is
 * registered on the first resume and removed on detach, and it rebuilds the list whenever a
 * location owner update is announced. Adding a location opens AddLocationActivity, and an Ok
 * result from it becomes the wizard's selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.SelectableRecyclerViewAdapter;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Result = Android.App.Result;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.LocationOwners
{
    public class LocationsFragment : Fragment, ILocationsView, SelectableRecyclerViewAdapter.IOnClickListener
    {
        #region Constants

        private const string ParameterUserId = "UserId";

        private const string ParameterTrialId = "TrialId";
        public const string ResultSelectedLocationOwnerId = "ResultLocationOwnerId";

        private const int RequestCodeAddLocation = 4320;

        private const int ItemIdSearch = 1441;

        #endregion

        #region Fields

        private RecyclerViewNoAnimations _rvLocations;

        private SelectableRecyclerViewAdapter _adapter;
        private LocationOwnerUpdateReceiver _receiver;
        private IMenuItem _searchViewMenuItem;
        private SearchView _searchView;

        #endregion

        #region Properties

        /// <summary>
        /// Read from the Arguments bundle on every access, under the keys CreateInstance writes.
        /// </summary>
        public string TrialId => Arguments.GetString(ParameterTrialId);

        public string UserId => Arguments.GetString(ParameterUserId);

        private ILocationsPresenter Presenter { get; set; }

        private AddSheetWizardActivity WizarActivity => Activity as AddSheetWizardActivity;

        /// <summary>
        /// The wizard presenter's current owner choice, or null when the host is not an
        /// AddSheetWizardActivity.
        /// </summary>
        public string LocationOwnerId => WizarActivity?.Presenter.SelectedLocationOwnerId;

        #endregion

        #region Methods

        public static LocationsFragment CreateInstance(string userId, string trialId)
        {
            var bundle = new Bundle();
            bundle.PutString(ParameterTrialId, trialId);
            bundle.PutString(ParameterUserId, userId);

            return new LocationsFragment
            {
                Arguments = bundle
            };
        }

        #region Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed so the host calls OnCreateOptionsMenu and the search box appears.
            HasOptionsMenu = true;
            // Runs before OnCreateView in the lifecycle, so Presenter is ready when OnCreateView
            // calls Presenter.OnCreate.
            CreatePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Uses the same layout and recycler id as the owner screen; only the title text
            // differs.
            var view = inflater.Inflate(Resource.Layout.LocationOwnersFragmentView, container, false);
            _rvLocations = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvLocationOwners);
            var title = view.FindViewById<AppCompatTextView>(Resource.Id.txtTitle);

            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            // The title reads "Select " followed by the translated location term, capitalized.
            title.Text = $@"Select {context.Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Capitalized)}";

            Presenter.OnCreate(this);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.SearchMenu, menu);
            _searchViewMenuItem = menu.FindItem(Resource.Id.action_search);
            var actionView = _searchViewMenuItem.ActionView;
            _searchView = (SearchView)actionView;
            _searchView.QueryTextChange += (s, e) =>
            {
                // Every keystroke filters the adapter that SetLocations built last.
                _adapter.Filter.InvokeFilter(e.NewText);
            };
            // Handling submit skips the SearchView's default action. Filtering is already live, so
            // submit only drops focus.
            _searchView.QueryTextSubmit += (s, e) =>
            {
                _searchView.ClearFocus();
                e.Handled = true;
            };
        }

        public override void OnResume()
        {
            base.OnResume();
            // A receiver is registered on the first resume and removed only in OnDetach, so later
            // pause and resume cycles keep using the receiver already registered.
            if (_receiver != null)
            {
                return;
            }
            _receiver = new LocationOwnerUpdateReceiver(this);
            // The receiver is registered with LocalBroadcastManager, so only broadcasts sent
            // inside this app with the action "addsheet.locationowner.updated" reach it.
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_receiver, new IntentFilter("addsheet.locationowner.updated"));
        }

        public override void OnDetach()
        {
            // The single registered receiver is unregistered here and releases its reference to
            // this fragment.
            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_receiver);
            _receiver = null;
            base.OnDetach();
        }

        #endregion

        private void CreatePresenter()
        {
            // A missing default context stops the fragment here with an ApplicationException,
            // before any view is built.
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateLocationsPresenter();
        }

        private void StartAddLocationActivity()
        {
            var intent = NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations.AddLocationActivity.CreateIntent(Activity);
            StartActivityForResult(intent, RequestCodeAddLocation);
        }

        #region Implementation of ILocationsView

        public void SetLocations(List<MutableLocation> locations)
        {
            var items = locations.ToDictionary(lo => lo.LocationId, lo => lo.DisplayName).ToList();

            // Preselects the presenter's current location id and passes the presenter's
            // add-permission flag.
            _adapter = new SelectableRecyclerViewAdapter(Context, this, items, Presenter.SelectedLocationId, Presenter.AddLocationsAllowed, true);
            _rvLocations.SetAdapter(_adapter);
            _adapter.NotifyDataSetChanged();
        }

        #endregion

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only a successful result for this fragment's add request is handled, and every
            // result still reaches the base call.
            if (requestCode == RequestCodeAddLocation && resultCode == (int)Result.Ok)
            {
                // The "LocationId" extra becomes the wizard's selection, and then the list is
                // rebuilt from the presenter's current locations.
                var result = data.GetStringExtra("LocationId");
                SetLocationIdResult(result);
                SetLocations(Presenter.Locations);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        #region Implementaton of SelectableRecyclerView.IOnClickListener

        public void OnUserClicked(string itemId)
        {
            // Example: an id with no matching location leaves l as null, so the check compares
            // null with the current selection and may pass null on.
            var l = Presenter.Locations.FirstOrDefault(loc => loc.LocationId == itemId);
            // Re-tapping the selected location changes nothing. Any other tap updates the
            // presenter first and then the wizard.
            if (l?.LocationId != Presenter.SelectedLocationId)
            {
                Presenter.SetSelectedLocation(l);
                SetLocationIdResult(itemId);
            }
        }

        private void SetLocationIdResult(string locationId)
        {
            WizarActivity?.SetSelectedLocationId(locationId);
        }

        private void OnLocationOwnerUpdated()
        {
            // Rebuilds the list from Presenter.Locations as the presenter currently holds it.
            SetLocations(Presenter.Locations);
        }

        public void OnAddItemClicked()
        {
            StartAddLocationActivity();
        }

        #endregion

        /// <summary>
        /// Forwards each matching broadcast to the fragment passed to its constructor, and that
        /// fragment then rebuilds its list.
        /// </summary>
        private class LocationOwnerUpdateReceiver : BroadcastReceiver
        {
            private LocationsFragment _fragment;

            public LocationOwnerUpdateReceiver(LocationsFragment fragment)
            {
                _fragment = fragment;
            }

            #region Overrides of BroadcastReceiver

            public override void OnReceive(Context context, Intent intent)
            {
                _fragment.OnLocationOwnerUpdated();
            }

            #endregion
        }
        #endregion
    }
}
