using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.SelectableRecyclerViewAdapter;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using Result = Android.App.Result;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.LocationOwners
{
    public class LocationOwnersFragment : Fragment, ILocationOwnersView, SelectableRecyclerViewAdapter.IOnClickListener
    {
        #region Constants

        private const string ParameterUserId = "UserId";

        private const string ParameterTrialId = "TrialId";

        public const string ResultSelectedLocationOwnerId = "ResultLocationOwnerId";

        private const int MenuItemIdAdd = 1314;

        private const int RequestCodeAddLocationOwner = 5665;

        #endregion

        #region Fields

        private RecyclerViewNoAnimations _rvLocationowners;

        private SelectableRecyclerViewAdapter _adapter;

        private IMenuItem _searchViewMenuItem;

        private SearchView _searchView;

        #endregion

        #region Properties

        /// <summary>
        /// Read from the Arguments bundle on every access, under the keys CreateInstance writes, so
        /// the fragment must be created through CreateInstance.
        /// </summary>
        public string TrialId => Arguments.GetString(ParameterTrialId);

        public string UserId => Arguments.GetString(ParameterUserId);

        /// <summary>
        /// Null when the host activity is not an AddSheetWizardActivity, and
        /// SetLocationOwnerIdResult then does nothing.
        /// </summary>
        private AddSheetWizardActivity WizardActivity => Activity as AddSheetWizardActivity;

        private ILocationOwnersPresenter Presenter { get; set; }

        #endregion

        #region Methods

        public static LocationOwnersFragment CreateInstance(string userId, string trialId)
        {
            var bundle = new Bundle();
            bundle.PutString(ParameterTrialId, trialId);
            bundle.PutString(ParameterUserId, userId);

            return new LocationOwnersFragment
            {
                Arguments = bundle
            };
        }

        #region Overrides

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Without this flag the host never calls OnCreateOptionsMenu, and the search box is
            // not added.
            HasOptionsMenu = true;
            // Runs before OnCreateView in the fragment lifecycle, so Presenter is already set when
            // OnCreateView and the click handlers use it.
            CreatePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.LocationOwnersFragmentView, container, false);
            _rvLocationowners = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvLocationOwners);
            var title = view.FindViewById<AppCompatTextView>(Resource.Id.txtTitle);

            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            title.Text = $@"Select {context.Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Capitalized)}";

            // Gives the presenter this fragment as its view; the list contents arrive through
            // SetLocationOwners.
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
                _adapter.Filter.InvokeFilter(e.NewText);
            };
            // Marking the event handled skips the SearchView's default submit action. The list is
            // already filtered on each keystroke, so submit only drops focus.
            _searchView.QueryTextSubmit += (s, e) =>
            {
                _searchView.ClearFocus();
                e.Handled = true;
            };
        }

        #endregion

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            // The default context also supplies the title translation in OnCreateView, so a
            // missing context stops the fragment here with an ApplicationException.
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateLocationOwnersPresenter();
        }

        private void StartAddLocationOwnerActivity()
        {
            var intent = AddLocationOwnerActivity.CreateIntent(Activity);
            StartActivityForResult(intent, RequestCodeAddLocationOwner);
        }

        #region Implementation of ILocationOwnersView

        public void SetLocationOwners(List<MutableLocationOwner> locationOwners)
        {
            // Pairs each owner id with its display name. ToDictionary throws if two owners share
            // an id or if an id is null.
            var items = locationOwners.ToDictionary(lo => lo.LocationOwnerId, lo => lo.DisplayName).ToList();
            // This row has a null id and always comes first; tapping it clears the selection
            // through OnUserClicked.
            items.Insert(0, new KeyValuePair<string, string>(null, "<none>"));
            _adapter = new SelectableRecyclerViewAdapter(Context, this, items, Presenter.SelectedLocationOwnerId, Presenter.AddLocationOwnersAllowed, true);
            _rvLocationowners.SetAdapter(_adapter);
            _adapter.NotifyDataSetChanged();
        }

        #endregion

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Only a successful result for this fragment's own add request is handled, and every
            // result still reaches the base call.
            if (requestCode == RequestCodeAddLocationOwner && resultCode == (int)Result.Ok)
            {
                // The new owner's id comes back in the "LocationOwnerId" extra. It becomes the
                // wizard's selection, and then the list is rebuilt from the presenter's current
                // owners.
                var result = data.GetStringExtra("LocationOwnerId");
                SetLocationOwnerIdResult(result);
                SetLocationOwners(Presenter.LocationOwners);
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }

        #region Implementaton of SelectableRecyclerView.IOnClickListener

        public void OnUserClicked(string itemId)
        {
            var lo = Presenter.LocationOwners.FirstOrDefault(l => l.LocationOwnerId == itemId);
            if (lo?.LocationOwnerId != Presenter.SelectedLocationOwnerId)
            {
                Presenter.SetSelectedLocationOwner(lo);
                SetLocationOwnerIdResult(itemId);
            }
        }

        private void SetLocationOwnerIdResult(string locationOwnerId)
        {
            WizardActivity?.SetSelectedLocationOwnerId(locationOwnerId);
        }

        public void OnAddItemClicked()
        {
            StartAddLocationOwnerActivity();
        }

        #endregion

        #endregion
    }
}
