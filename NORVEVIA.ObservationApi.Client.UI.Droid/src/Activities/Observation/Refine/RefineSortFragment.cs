using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using Fragment = AndroidX.Fragment.App.Fragment;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// The sort page of RefineSortActivity. Every choice is handed to the presenter at once, which
    /// copies it into the sheet item loader's sort options; the activity's Done only closes with Ok,
    /// and its Up restores the loader's saved settings through CancelRefine.
    /// </summary>
    public class RefineSortFragment : Fragment, IRefineSortView
    {
        private const string ArgsViewType = "ViewType";

        /// <summary>
        /// The choices of the subitem order spinner, in the order they are listed.
        /// </summary>
        private static readonly SubitemSortOrder[] SubitemSortOrders =
        {
            SubitemSortOrder.Default,
            SubitemSortOrder.SortSubitems,
            SubitemSortOrder.NoSubitems
        };

        private Spinner _spSortProperty;
        private Spinner _spSortOrder;
        private LinearLayout _llSubitemSortOrder;
        private Spinner _spSubitemSortOrder;

        /// <summary>
        /// The properties behind the sort property spinner, whose first entry is "None".
        /// </summary>
        private List<SheetPropertyView> _sortableProperties = new List<SheetPropertyView>();

        /// <summary>
        /// The orders behind the sort order spinner; they depend on the chosen property.
        /// </summary>
        private List<SortOrder> _sortOrders = new List<SortOrder>();

        private SheetRefinementSortOptions _currentSortOptions;

        /// <summary>
        /// Set while the spinners are filled from the presenter, so the selections made there are
        /// not sent back to it as user choices.
        /// </summary>
        private bool _isUpdatingViews;

        private IRefinePresenter Presenter { get; set; }

        /// <summary>
        /// Kept in the arguments because Android recreates fragments through the default constructor
        /// and restores only Arguments.
        /// </summary>
        public ObservationSortViewType ViewType => (ObservationSortViewType)Arguments.GetInt(ArgsViewType, (int)ObservationSortViewType.Items);

        public static RefineSortFragment NewInstance(ObservationSortViewType viewType)
        {
            var bundle = new Bundle();
            bundle.PutInt(ArgsViewType, (int)viewType);
            return new RefineSortFragment { Arguments = bundle };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The presenter holds no state of its own: it works on the shared sheet item loader, so
            // this instance sees the same options as the activity's.
            CreatePresenter();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.RefineSortFragmentView, container, false);

            _spSortProperty = rootView.FindViewById<Spinner>(Resource.Id.spSortProperty);
            _spSortOrder = rootView.FindViewById<Spinner>(Resource.Id.spSortOrder);
            _llSubitemSortOrder = rootView.FindViewById<LinearLayout>(Resource.Id.llSubitemSortOrder);
            _spSubitemSortOrder = rootView.FindViewById<Spinner>(Resource.Id.spSubitemSortOrder);

            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;
            var entities = translator.Translate(ViewType == ObservationSortViewType.Items ? TranslatorConstants.Items : TranslatorConstants.Subitems);
            var subitems = translator.Translate(TranslatorConstants.Subitems);

            rootView.FindViewById<TextView>(Resource.Id.txtSortPropertyLabel).Text = $"Sort {entities} by";
            rootView.FindViewById<TextView>(Resource.Id.txtSortOrderLabel).Text = "Order";
            rootView.FindViewById<TextView>(Resource.Id.txtSubitemSortOrderLabel).Text = translator.Translate(TranslatorConstants.Subitems, TranslationOutputStyle.Capitalized);

            var itemsCapitalized = translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Capitalized);
            // The texts follow the order of SubitemSortOrders.
            _spSubitemSortOrder.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, new List<string>
            {
                "Default",
                $"{itemsCapitalized} with {subitems} first",
                $"{itemsCapitalized} without {subitems} first"
            });

            // Subitems cannot have subitems, and an item list without subitems has nothing to order
            // them by.
            _llSubitemSortOrder.Visibility = ViewType == ObservationSortViewType.Items && Presenter.IsRefineSubitemPropertiesEnabled
                ? ViewStates.Visible
                : ViewStates.Gone;

            _spSortProperty.ItemSelected += SortPropertyOnItemSelected;
            _spSortOrder.ItemSelected += SortOrderOnItemSelected;
            _spSubitemSortOrder.ItemSelected += SubitemSortOrderOnItemSelected;

            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Calls SetSortableProperties, then SetCurrentSortOptions with the loader's options.
            Presenter.OnResumeSortView(this);
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No default context");
            }

            Presenter = context.CreateRefinePresenter();
        }

        public void SetSortableProperties(IEnumerable<SheetPropertyView> properties)
        {
            _sortableProperties = properties?.ToList() ?? new List<SheetPropertyView>();

            var names = new List<string> { "None" };
            names.AddRange(_sortableProperties.Select(p => p.Name));

            _isUpdatingViews = true;
            try
            {
                _spSortProperty.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, names);
            }
            finally
            {
                _isUpdatingViews = false;
            }

            UpdateViews();
        }

        public void SetCurrentSortOptions(SheetRefinementSortOptions options)
        {
            _currentSortOptions = options;
            UpdateViews();
        }

        /// <summary>
        /// Shows the current options in the three spinners. The order spinner is rebuilt because its
        /// choices depend on the property, and it is disabled while no property is chosen, since the
        /// order is then always the default.
        /// </summary>
        private void UpdateViews()
        {
            if (_currentSortOptions == null || _spSortProperty == null)
            {
                return;
            }

            _isUpdatingViews = true;
            try
            {
                var property = _sortableProperties.FirstOrDefault(p => p.PropertyId == _currentSortOptions.SortPropertyId);
                _spSortProperty.SetSelection(property == null ? 0 : _sortableProperties.IndexOf(property) + 1);

                _sortOrders = GetSortOrders(property);
                // An order stored earlier that the property no longer offers is still shown as it is.
                if (!_sortOrders.Contains(_currentSortOptions.SortOrder))
                {
                    _sortOrders.Add(_currentSortOptions.SortOrder);
                }

                _spSortOrder.Adapter = new ArrayAdapter<string>(Context, Android.Resource.Layout.SimpleListItem1, _sortOrders.Select(GetSortOrderText).ToList());
                _spSortOrder.SetSelection(_sortOrders.IndexOf(_currentSortOptions.SortOrder));
                _spSortOrder.Enabled = property != null;

                _spSubitemSortOrder.SetSelection(Math.Max(0, Array.IndexOf(SubitemSortOrders, _currentSortOptions.SubitemSortOrder)));
            }
            finally
            {
                _isUpdatingViews = false;
            }
        }

        /// <summary>
        /// Without a property only the default order exists. The photo orders are offered only for
        /// properties that can hold photos for the items of this view.
        /// </summary>
        private List<SortOrder> GetSortOrders(SheetPropertyView property)
        {
            if (property == null)
            {
                return new List<SortOrder> { SortOrder.Default };
            }

            var sortOrders = new List<SortOrder> { SortOrder.Ascending, SortOrder.Descending };

            var photosAvailable = ViewType == ObservationSortViewType.Items
                ? property.PhotosAvailableItems == true
                : property.PhotosAvailableSubitems == true;

            if (photosAvailable)
            {
                sortOrders.Add(SortOrder.HasPhoto);
                sortOrders.Add(SortOrder.NoPhoto);
            }

            return sortOrders;
        }

        private static string GetSortOrderText(SortOrder sortOrder)
        {
            switch (sortOrder)
            {
                case SortOrder.Ascending:
                    return "Ascending";
                case SortOrder.Descending:
                    return "Descending";
                case SortOrder.HasPhoto:
                    return "With photo first";
                case SortOrder.NoPhoto:
                    return "Without photo first";
                default:
                    return "Default";
            }
        }

        private void SortPropertyOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentSortOptions == null)
            {
                return;
            }

            var propertyId = e.Position <= 0 ? null : _sortableProperties[e.Position - 1].PropertyId;

            // Android also reports the selection made while filling the spinner.
            if (propertyId == _currentSortOptions.SortPropertyId)
            {
                return;
            }

            var options = CopyCurrentSortOptions();
            options.SortPropertyId = propertyId;
            // The presenter resets the order for the new property and shows it through
            // SetCurrentSortOptions.
            ApplySortOptions(options);
        }

        private void SortOrderOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentSortOptions == null || e.Position < 0 || e.Position >= _sortOrders.Count)
            {
                return;
            }

            var sortOrder = _sortOrders[e.Position];

            if (sortOrder == _currentSortOptions.SortOrder)
            {
                return;
            }

            var options = CopyCurrentSortOptions();
            options.SortOrder = sortOrder;
            ApplySortOptions(options);
        }

        private void SubitemSortOrderOnItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            if (_isUpdatingViews || _currentSortOptions == null || e.Position < 0 || e.Position >= SubitemSortOrders.Length)
            {
                return;
            }

            var subitemSortOrder = SubitemSortOrders[e.Position];

            if (subitemSortOrder == _currentSortOptions.SubitemSortOrder)
            {
                return;
            }

            var options = CopyCurrentSortOptions();
            options.SubitemSortOrder = subitemSortOrder;
            ApplySortOptions(options);
        }

        /// <summary>
        /// A new instance of the type the presenter expects for this view type: the options shown
        /// may be the loader's own instance, which must only change through the presenter.
        /// </summary>
        private SheetRefinementSortOptions CopyCurrentSortOptions()
        {
            SheetRefinementSortOptions options = ViewType == ObservationSortViewType.Items
                ? new SheetRefinementItemSortOptions()
                : new SheetRefinementSubitemSortOptions();
            options.CopyFrom(_currentSortOptions);
            return options;
        }

        private void ApplySortOptions(SheetRefinementSortOptions options)
        {
            Presenter.SetSortOptions(this, options);
            _currentSortOptions = options;
            UpdateViews();
        }
    }
}
