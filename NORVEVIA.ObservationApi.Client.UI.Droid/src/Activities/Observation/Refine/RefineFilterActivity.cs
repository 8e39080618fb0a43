using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.LocalBroadcastManager.Content;
using Xamarin.Essentials;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// The filter screen: which entities the list shows, a property value filter, and below them
    /// SelectFilteredItemsFragment for choosing the items. The first two are handed to the
    /// presenter at once and change the sheet item loader in place; the caller has taken a
    /// snapshot with PrepareOpenRefineDialog, so Up and back restore it with CancelRefine. The
    /// item selection is only stored on Done, which tells the fragment to save through its local
    /// broadcast. Done returns Ok, after which the caller refreshes its list.
    /// The listed configuration changes do not recreate the activity.
    /// </summary>
    [Activity(Label = "Filter",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = (ConfigChanges.Keyboard |
           ConfigChanges.KeyboardHidden |
           ConfigChanges.ScreenSize |
           ConfigChanges.Orientation),
        ExcludeFromRecents = true)]
    public class RefineFilterActivity : AppCompatActivity, IRefineFilterView
    {
        private const string ParameterOnlyItemSelection = "ParameterOnlyItemSelection";

        private const string TagSelectFilteredItemsFragment = "SelectFilteredItemsFragment";

        private const int MenuItemIdDone = 8895;

        /// <summary>
        /// The choices of the filter operator spinner while a property is chosen.
        /// </summary>
        private static readonly RefineFilterOperator[] FilterOperators =
        {
            RefineFilterOperator.HasValue,
            RefineFilterOperator.NoValue
        };

        private IRefinePresenter _presenter;

        private LinearLayout _llRefineOptions;
        private Spinner _spItemRefinement;
        private Spinner _spFilterProperty;
        private Spinner _spFilterOperator;

        /// <summary>
        /// The refinements behind the item refinement spinner.
        /// </summary>
        private List<ItemRefinement> _itemRefinements = new List<ItemRefinement>();

        /// <summary>
        /// The properties behind the filter property spinner, whose first entry is "None".
        /// </summary>
        private List<SheetPropertyView> _filterableProperties = new List<SheetPropertyView>();

        private RefinementFilterOptions _currentFilterOptions;

        /// <summary>
        /// Set while the spinners are filled from the presenter, so the selections made there are
        /// not sent back to it as user choices.
        /// </summary>
        private bool _isUpdatingViews;

        /// <summary>
        /// True when the screen is opened only to choose the items (as when a sheet is first
        /// opened); the entity and property value filter are then hidden.
        /// </summary>
        private bool OnlyItemSelection => Intent.GetBooleanExtra(ParameterOnlyItemSelection, false);

        /// <summary>
        /// Follows the loader's refinement, as the sort screen does: subitem refinement filters on
        /// subitem properties, every other refinement on item properties.
        /// </summary>
        public ObservationSortViewType ViewType => _presenter.CurrentItemRefinement == ItemRefinement.Subitems
            ? ObservationSortViewType.Subitems
            : ObservationSortViewType.Items;

        public static Intent CreateIntent(Context context, bool onlyItemSelection)
        {
            var intent = new Intent(context, typeof(RefineFilterActivity));
            intent.PutExtra(ParameterOnlyItemSelection, onlyItemSelection);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.RefineFilterActivityView);
            // A touch outside would close the screen without CancelRefine and leave unconfirmed
            // changes in the loader, so only Done, Up and back end it.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _llRefineOptions = FindViewById<LinearLayout>(Resource.Id.llRefineOptions);
            _spItemRefinement = FindViewById<Spinner>(Resource.Id.spItemRefinement);
            _spFilterProperty = FindViewById<Spinner>(Resource.Id.spFilterProperty);
            _spFilterOperator = FindViewById<Spinner>(Resource.Id.spFilterOperator);

            CreatePresenter();

            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;
            SupportActionBar.Title = "Filter " + translator.Translate(TranslatorConstants.Items);
            FindViewById<TextView>(Resource.Id.txtItemRefinementLabel).Text = "Show";
            FindViewById<TextView>(Resource.Id.txtFilterPropertyLabel).Text = translator.Translate(TranslatorConstants.PropertyValue, TranslationOutputStyle.Capitalized);

            _llRefineOptions.Visibility = OnlyItemSelection ? ViewStates.Gone : ViewStates.Visible;

            _spItemRefinement.ItemSelected += ItemRefinementOnItemSelected;
            _spFilterProperty.ItemSelected += FilterPropertyOnItemSelected;
            _spFilterOperator.ItemSelected += FilterOperatorOnItemSelected;

            var ft = SupportFragmentManager.BeginTransaction();
            ft.Replace(Resource.Id.flFragment, SelectFilteredItemsFragment.NewInstance(), TagSelectFilteredItemsFragment);
            ft.Commit();
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateRefinePresenter();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The filter options are hidden when only items are chosen, so they are neither
            // filled nor counted as viewed.
            if (!OnlyItemSelection)
            {
                // Calls SetCurrentItemRefinement, SetFilterableProperties and SetCurrentFilterOptions.
                _presenter.OnResumeFilterView(this);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuItemIdDone, 0, "Done").SetShowAsAction(ShowAsAction.Always);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The fragment saves the item selection when it receives the broadcast. It is sent
                // synchronously so the selection is stored before the screen closes and the caller
                // refreshes. Ok is set here as well, because the entity and property value filter
                // have already changed even when the fragment is not listening.
                case MenuItemIdDone:
                    LocalBroadcastManager.GetInstance(this).SendBroadcastSync(new Intent(SelectFilteredItemsFragment.IntentActionSave));
                    SetResult(Result.Ok);
                    Finish();
                    return true;
                case Android.Resource.Id.Home:
                    Cancel();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public override void OnBackPressed()
        {
            Cancel();
        }

        /// <summary>
        /// Restores the loader's refinement to the snapshot taken before this screen opened and
        /// returns Canceled; the item selection is not saved.
        /// </summary>
        private void Cancel()
        {
            _presenter.CancelRefine();
            SetResult(Result.Canceled);
            Finish();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Xamarin.Essentials permission requests only complete when results are forwarded
            // here.
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        public void SetCurrentItemRefinement(ItemRefinement currentRefinement, bool isSubitemRefinementAllowed)
        {
            // Subitems are offered only when the sheet has subitems under the current selection.
            _itemRefinements = new List<ItemRefinement> { ItemRefinement.Both, ItemRefinement.Items };
            if (isSubitemRefinementAllowed)
            {
                _itemRefinements.Add(ItemRefinement.Subitems);
            }

            // A refinement set elsewhere that is not offered here is still shown as it is.
            if (!_itemRefinements.Contains(currentRefinement))
            {
                _itemRefinements.Add(currentRefinement);
            }

            // The refinement names are translation keys.
            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;
            var names = _itemRefinements.Select(r => translator.Translate(new Translatable(r.ToString()), TranslationOutputStyle.Capitalized)).ToList();

            _isUpdatingViews = true;
            try
            {
                _spItemRefinement.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, names);
                _spItemRefinement.SetSelection(_itemRefinements.IndexOf(currentRefinement));
            }
            finally
            {
                _isUpdatingViews = false;
            }
        }

        public void SetFilterableProperties(IEnumerable<SheetPropertyView> properties)
        {
            _filterableProperties = properties?.ToList() ?? new List<SheetPropertyView>();

            var names = new List<string> { "None" };
            names.AddRange(_filterableProperties.Select(p => p.Name));

            _isUpdatingViews = true;
            try
            {
                _spFilterProperty.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, names);
            }
            finally
            {
                _isUpdatingViews = false;
            }

            UpdateFilterViews();
        }

        public void SetCurrentFilterOptions(RefinementFilterOptions options)
        {
            _currentFilterOptions = options;
            UpdateFilterViews();
        }

        public void ShowToastMessage(string message)
        {
            Toast.MakeText(this, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Shows the current filter options. The operator spinner is disabled and shows "None"
        /// while no property is chosen, since the operator is then always None.
        /// </summary>
        private void UpdateFilterViews()
        {
            if (_currentFilterOptions == null)
            {
                return;
            }

            _isUpdatingViews = true;
            try
            {
                var property = _filterableProperties.FirstOrDefault(p => p.PropertyId == _currentFilterOptions.FilterPropertyId);
                _spFilterProperty.SetSelection(property == null ? 0 : _filterableProperties.IndexOf(property) + 1);

                var operatorNames = property == null
                    ? new List<string> { "None" }
                    : FilterOperators.Select(GetFilterOperatorText).ToList();

                _spFilterOperator.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, operatorNames);
                _spFilterOperator.SetSelection(property == null ? 0 : Math.Max(0, Array.IndexOf(FilterOperators, _currentFilterOptions.FilterOperator)));
                _spFilterOperator.Enabled = property != null;
            }
            finally
            {
                _isUpdatingViews = false;
            }
        }

        private static string GetFilterOperatorText(RefineFilterOperator filterOperator)
        {
            return filterOperator == RefineFilterOperator.NoValue ? "Has no value" : "Has value";
        }

        private void ItemRefinementOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || e.Position < 0 || e.Position >= _itemRefinements.Count)
            {
                return;
            }

            var itemRefinement = _itemRefinements[e.Position];

            // Android also reports the selection made while filling the spinner.
            if (itemRefinement == _presenter.CurrentItemRefinement)
            {
                return;
            }

            // An accepted refinement refreshes the whole screen through OnResumeFilterView; a
            // rejected one is explained in a toast and the spinner is reset.
            _presenter.SetObservationItemRefinement(this, itemRefinement);
        }

        private void FilterPropertyOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentFilterOptions == null)
            {
                return;
            }

            var propertyId = e.Position <= 0 ? null : _filterableProperties[e.Position - 1].PropertyId;

            if (propertyId == _currentFilterOptions.FilterPropertyId)
            {
                return;
            }

            var options = new RefinementFilterOptions();
            options.CopyFrom(_currentFilterOptions);
            options.FilterPropertyId = propertyId;
            // The presenter sets the operator for the new property and shows it through
            // SetCurrentFilterOptions.
            ApplyFilterOptions(options);
        }

        private void FilterOperatorOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentFilterOptions == null || _currentFilterOptions.FilterPropertyId == null
                || e.Position < 0 || e.Position >= FilterOperators.Length)
            {
                return;
            }

            var filterOperator = FilterOperators[e.Position];

            if (filterOperator == _currentFilterOptions.FilterOperator)
            {
                return;
            }

            var options = new RefinementFilterOptions();
            options.CopyFrom(_currentFilterOptions);
            options.FilterOperator = filterOperator;
            ApplyFilterOptions(options);
        }

        /// <summary>
        /// The options shown may be the loader's own instance, so a new one is handed to the
        /// presenter, which copies it into the loader.
        /// </summary>
        private void ApplyFilterOptions(RefinementFilterOptions options)
        {
            _presenter.SetFilterOptions(this, options);
            _currentFilterOptions = options;
            UpdateFilterViews();
        }
    }
}
