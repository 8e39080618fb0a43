/*
 * Shows an observation sheet's properties as pages of property fragments in two view pagers, one
 * for item properties and one for subitem properties; whichever is visible counts as active.
 * OnResume builds both PropertyViewPagerAdapters from the presenter's properties once the views
 * exist. A one-shot global layout listener then sets how many fragments fit on a page from the
 * active pager's width, and it is registered again after configuration changes and reloads. Page
 * selections are snapped to page boundaries and reflected in the host activity's paging text.
 * Value and current-item changes go out as local broadcasts tagged with the active pager's
 * property type.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.ViewPager.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Acts as the pager callback, the layout listener and the back handler itself, so the adapters
    /// and the view tree call straight back into this instance.
    /// </summary>
    public class ObservationDetailsFragment : Fragment, IObservationViewPagerCallback, ViewTreeObserver.IOnGlobalLayoutListener, IImplementsOnBackPressed
    {
        public const string ParameterUserId = "UserId";
        public const string ParameterSheetId = "SheetId";

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private ObservationViewPager _itemViewPager;
        private ObservationViewPager _subitemViewPager;
        private PropertyViewPagerAdapter _adapter;
        private PropertyViewPagerAdapter _subitemAdapter;
        /// <summary>
        /// Properties per page from the last layout pass. It stays zero until the first layout, and
        /// adapters created before then receive that zero.
        /// </summary>
        private int _lastFragmentsPerPage;

        /// <summary>
        /// Read from the bundle set by NewInstance; a fragment constructed any other way has no
        /// Arguments to read from.
        /// </summary>
        public string UserId => Arguments.GetString(ParameterUserId);

        public string SheetId => Arguments.GetString(ParameterSheetId);

        public IObservationPresenter Presenter
        {
            get
            {
                // The presenter is owned by the host activity, so hosting this fragment elsewhere
                // fails on the first access.
                if (!(Activity is IHasObservationPresenter presenterContainer))
                {
                    throw new ApplicationException("Activity does not implement IHasObservationPresenter");
                }

                return presenterContainer.ObservationPresenter;
            }
        }

        /// <summary>
        /// Null when the host is not an ObservationActivity, which makes UpdatePagingTextView
        /// throw.
        /// </summary>
        private TextView PagingTextView => (Activity as ObservationActivity)?.PagingTextView;

        public void UpdatePropertyValues()
        {
            Intent intent = new Intent("local_intent_UpdatePropertyValue");
            intent.PutExtra("local_intent_extra_PropertyType",
                ActiveViewPager == _subitemViewPager ? PropertyFragmentPropertyType.SubitemProperty : PropertyFragmentPropertyType.ItemProperty);
            LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);
        }

        public void OnCurrentItemChanged()
        {
            Intent intent = new Intent("local_intent_OnCurrentItemChanged");
            intent.PutExtra("local_intent_extra_PropertyType",
                ActiveViewPager == _subitemViewPager ? PropertyFragmentPropertyType.SubitemProperty : PropertyFragmentPropertyType.ItemProperty);
            // The first property id is added only when auto focus is on and the left drawer is
            // closed. First throws on an empty sequence, so the active refined list must hold at
            // least one property here.
            if (Activity is ObservationActivity observationActivity && Presenter.AutoFocusOnFirstProperty &&
                !observationActivity.IsLeftDrawerOpen())
            {
                intent.PutExtra("FirstPropertyId",
                    ActiveViewPager == _subitemViewPager
                        ? Presenter.RefinedSubitemProperties.First().PropertyId
                        : Presenter.RefinedItemProperties.First().PropertyId);
            }

            LocalBroadcastManager.GetInstance(Context).SendBroadcast(intent);
        }

        public bool OnBackPressed()
        {
            return Presenter.OnLeave();
        }

        public static ObservationDetailsFragment NewInstance(string userId, string sheetId)
        {
            return new ObservationDetailsFragment { Arguments = CreateExtras(userId, sheetId) };
        }

        private static Bundle CreateExtras(string userId, string sheetId)
        {
            Bundle extras = new Bundle();
            extras.PutString(ParameterUserId, userId);
            extras.PutString(ParameterSheetId, sheetId);
            return extras;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Log.Debug(m => m("OnCreate"));
        }

        public override void OnResume()
        {
            base.OnResume();
            Log.Debug(m => m("OnResume"));

            // On a later resume with both adapters in place, the visible pager is rewound to
            // position 0. On the first resume the adapters are built instead; this relies on
            // OnCreateView having already set the pager fields.
            if (ActiveViewPager != null && _adapter != null && _subitemAdapter != null)
            {
                Log.Debug(m => m("OnResume - Set viewpager to position {0}", 0));
                ActiveViewPager.SetCurrentItem(0, true);
            }

            if (_adapter == null || _subitemAdapter == null)
            {
                // Uses _lastFragmentsPerPage, which is still zero if no layout pass has run yet.
                InitializePropertyFragments();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return container == null ? null : CreateObservationDetailsView(inflater, container);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            Log.Debug(m => m("OnSaveInstanceState"));
            base.OnSaveInstanceState(outState);
            // Only the pager visible at save time is asked to store its state.
            ActiveViewPager?.SetSaveInstanceState();
        }

        private View CreateObservationDetailsView(LayoutInflater inflater, ViewGroup container)
        {
            Log.Debug(m => m("CreateObservationDetailsView"));
            View rootView = inflater.Inflate(Resource.Layout.ObservationDetailsView, container, false);
            _itemViewPager = rootView.FindViewById<ObservationViewPager>(Resource.Id.itemViewPager);
            _subitemViewPager = rootView.FindViewById<ObservationViewPager>(Resource.Id.subItemViewPager);
            // Both pagers share one selection handler, which uses the sender to tell them apart.
            _itemViewPager.PageSelected += ViewPagerPageSelected;
            _subitemViewPager.PageSelected += ViewPagerPageSelected;
            // Registered on the item pager so the page size is computed after the first layout,
            // when widths are known.
            _itemViewPager.ViewTreeObserver.AddOnGlobalLayoutListener(this);

            return rootView;
        }

        private void ViewPagerGlobalLayout()
        {
            // This is decided before the adapters are touched. An adapter created with a zero
            // count per page (before the first layout) is sized here like any other.
            var setAdapter = _adapter == null;
            // Derived from the active pager's width, so one pager must be visible when the layout
            // pass runs.
            _lastFragmentsPerPage =
                PropertiesPerPageHelper.CalculatePropertiesPerPage(Presenter, ActiveViewPager.Width);
            // Only adapters that already exist are resized; NotifyDataSetChanged makes each pager
            // read the new count again.
            if (!setAdapter)
            {
                _adapter.FragmentsPerPage = _lastFragmentsPerPage;
                _adapter.NotifyDataSetChanged();
                _subitemAdapter.FragmentsPerPage = _lastFragmentsPerPage;
                _subitemAdapter.NotifyDataSetChanged();

                // The paging text is refreshed 100 ms later through a Handler on the current
                // thread's looper instead of right away.
                new Handler().PostDelayed(() =>
                {
                    UpdatePagingTextView(ActiveViewPager);
                }, 100);
            }

            // Removing the listener makes it one-shot: later layouts are ignored until it is added
            // again.
            _itemViewPager.ViewTreeObserver.RemoveGlobalOnLayoutListener(this);

            // An offscreen limit equal to the fragment count keeps every property fragment of each
            // pager alive.
            _itemViewPager.OffscreenPageLimit = _adapter.Count;
            _subitemViewPager.OffscreenPageLimit = _subitemAdapter.Count;
            GCHelper.CollectOnNougat();
            Log.Debug(m => m("Fragments per page set to {0}", _adapter.FragmentsPerPage));
        }

        private void InitializePropertyFragments()
        {
            // Both presenter properties and the sheet must be set before the adapters can be
            // built.
            var allProperties = Presenter.Properties ?? throw new ApplicationException("properties not set");
            if (Presenter.Sheet == null)
            {
                throw new ApplicationException("sheet not set");
            }

            // Hidden properties are dropped after sorting; OrderBy is stable, so properties with
            // equal sequence numbers keep their input order.
            var itemProperties = allProperties
                .Where(x => x.IsItemProperty)
                .OrderBy(x => x.ItemSequence)
                .Where(x => x.IsVisibleForItemRefinement)
                .Select(x => x.PropertyId)
                .ToArray();

            var subitemProperties = allProperties
                .Where(x => x.IsSubitemProperty)
                .OrderBy(x => x.SubitemSequence)
                .Where(x => x.IsVisibleForSubitemRefinement)
                .Select(x => x.PropertyId)
                .ToArray();

            // Both adapters share the fragment manager and use this fragment as their callback;
            // only the property type tells them apart.
            _adapter = new PropertyViewPagerAdapter(
                FragmentManager,
                itemProperties,
                _lastFragmentsPerPage,
                this,
                PropertyFragmentPropertyType.ItemProperty);
            _itemViewPager.Adapter = _adapter;

            _subitemAdapter = new PropertyViewPagerAdapter(
                FragmentManager,
                subitemProperties,
                _lastFragmentsPerPage,
                this,
                PropertyFragmentPropertyType.SubitemProperty);
            _subitemViewPager.Adapter = _subitemAdapter;
        }

        private void UpdatePagingTextView(ObservationViewPager viewPager, int? currentPage = null)
        {
            PropertyViewPagerAdapter viewPagerAdapter = viewPager.Adapter as PropertyViewPagerAdapter ??
                                                        throw new ApplicationException("adapter not set");
            TextView pagingTextView = PagingTextView ??
                                      throw new ApplicationException("PagingTextView not set");
            // When no page is passed, it is derived from the pager's current position.
            currentPage = currentPage ?? viewPagerAdapter.GetPageForViewPagerPosition(viewPager.CurrentItem);

            // Example: 10 properties at 3 per page gives ceil(3.33) = 4, so page 2 shows "2 / 4".
            // FragmentsPerPage must not be zero, because decimal division by zero throws.
            decimal pages = Math.Ceiling((decimal)viewPagerAdapter.Count / viewPagerAdapter.FragmentsPerPage);
            var pagingText = $"{currentPage} / {pages}";
            pagingTextView.Text = pagingText;
        }

        public void JumpToFirstPropertyView()
        {
            // Both pagers are rewound, so the hidden one also starts at its first page when it is
            // shown.
            _itemViewPager?.SetCurrentItem(0, true);
            _subitemViewPager?.SetCurrentItem(0, true);

            UnfocusFocusedView();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            // Registered before the base call so the next layout recomputes the page size from the
            // new width.
            ActiveViewPager.ViewTreeObserver.AddOnGlobalLayoutListener(this);
            base.OnConfigurationChanged(newConfig);
        }

        private void ViewPagerPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            if (!(sender is ObservationViewPager viewPager))
            {
                throw new ApplicationException("sender is not a observation view pager");
            }

            PropertyViewPagerAdapter propertyViewPagerAdapter = viewPager.PropertyViewPagerAdapter;

            var position = e.Position;
            // The last position is a fixed stop, even when it does not start a page.
            var maxIndex = propertyViewPagerAdapter.Count - 1;

            // Snap to last viewpager page if position is within last viewpager page
            while (propertyViewPagerAdapter.IsPostionInLastViewPagerPage(position))
            {
                // The body returns on its first pass, so this loop acts as an if. The last index
                // is recorded as the previous position for the next comparison.
                viewPager.SetCurrentItem(maxIndex, true);
                propertyViewPagerAdapter.PreviousViewPagerPosition = maxIndex;
                UpdatePagingTextView(viewPager, propertyViewPagerAdapter.GetPageForViewPagerPosition(maxIndex));
                return;
            }

            // Snap to next viewpager page if we swipe left or right
            while (position != maxIndex && position % propertyViewPagerAdapter.FragmentsPerPage != 0)
            {
                // Moves toward the swipe direction. With 3 per page and previous position 3,
                // selecting 4 counts up to 6; with previous 6, selecting 5 counts down to 3. Zero
                // and the last index always stop the loop, and FragmentsPerPage must not be zero
                // for the modulo.
                if (propertyViewPagerAdapter.PreviousViewPagerPosition > position)
                {
                    position--;
                }
                else
                {
                    position++;
                }
            }

            // Focus is cleared only when the snapped position differs from the recorded one, that
            // is, when the page actually changes.
            if (position != propertyViewPagerAdapter.PreviousViewPagerPosition)
            {
                viewPager.UnfocusFocusedView();
            }

            UpdatePagingTextView(viewPager, propertyViewPagerAdapter.GetPageForViewPagerPosition(position));
            // Recorded before the move, so a selection raised by this SetCurrentItem compares
            // against the snapped position and stays there.
            propertyViewPagerAdapter.PreviousViewPagerPosition = position;
            viewPager.SetCurrentItem(position, true);
        }

        public bool HideKeyboardAndClearFocus()
        {
            // Both pagers are always unfocused, since the calls are not short-circuited; the
            // result is true when either call returned true.
            var result1 = false;
            if (_itemViewPager != null)
            {
                result1 = _itemViewPager.UnfocusFocusedView();
            }

            var result2 = false;
            if (_subitemViewPager != null)
            {
                result2 = _subitemViewPager.UnfocusFocusedView();
            }

            return result2 || result1;
        }

        private ObservationViewPager ActiveViewPager
        {
            get
            {
                // The item pager wins when both are visible; null is returned when neither is
                // visible or the views were never created.
                if (_itemViewPager != null && _itemViewPager.Visibility == ViewStates.Visible)
                {
                    return _itemViewPager;
                }

                if (_subitemViewPager != null && _subitemViewPager.Visibility == ViewStates.Visible)
                {
                    return _subitemViewPager;
                }

                return null;
            }
        }

        public void ReloadViewPager()
        {
            // The refined property lists replace the fragment lists built from all properties in
            // InitializePropertyFragments.
            _itemViewPager.PropertyViewPagerAdapter.ChangeFragments(
                Presenter.RefinedItemProperties
                    .Select(p => p.PropertyId)
                    .ToArray());

            _subitemViewPager.PropertyViewPagerAdapter.ChangeFragments(
                Presenter.RefinedSubitemProperties
                    .Select(p => p.PropertyId)
                    .ToArray());

            JumpToFirstPropertyView();
            // Re-registered so the next layout resizes pages and the offscreen limits for the new
            // fragment counts.
            ActiveViewPager.ViewTreeObserver.AddOnGlobalLayoutListener(this);
        }

        public void NavigateToPropertyIndex(int index)
        {
            if (ActiveViewPager != null)
            {
                var adapter = ActiveViewPager.PropertyViewPagerAdapter;

                // Turns a property index into the start position of the page holding it. The title
                // flashes only if the adapter has a registered fragment for that index.
                var viewPagerIndex = adapter.CalculatePageStartIndexForPosition(index);
                ActiveViewPager.SetCurrentItem(viewPagerIndex, true);

                var fragment = adapter.GetRegisteredFragment(index);
                fragment?.FlashTitle();
            }
        }

        public void EditTextFieldClicked(Fragment child, View focused)
        {
            // Passes the child fragment's root view and the clicked field to the active pager's
            // focus handling.
            ActiveViewPager?.RequestManualChildFocus(child.View, focused);
        }

        public void UnfocusFocusedView()
        {
            ActiveViewPager?.UnfocusFocusedView();
        }

        public void OnGlobalLayout()
        {
            ViewPagerGlobalLayout();
        }

        public void ShowItemProperties()
        {
            // Made visible first so ActiveViewPager resolves to the item pager when the paging
            // text is updated.
            _itemViewPager.Visibility = ViewStates.Visible;
            _subitemViewPager.UnfocusFocusedView();
            _subitemViewPager.Visibility = ViewStates.Gone;
            UpdatePagingTextView(ActiveViewPager);
        }

        public void ShowSubitemProperties()
        {
            _itemViewPager.UnfocusFocusedView();
            // Hidden before the subitem pager is shown, because ActiveViewPager would prefer the
            // item pager while both are visible.
            _itemViewPager.Visibility = ViewStates.Gone;

            _subitemViewPager.Visibility = ViewStates.Visible;
            UpdatePagingTextView(ActiveViewPager);
        }

        internal void OnPropertyValueScanned(string scannedValue)
        {
            // A scanned value goes only into the active pager's focused text field and is dropped
            // when no field has focus.
            var editTextView = ActiveViewPager?.FocusedEditText;
            if (editTextView != null)
            {
                editTextView.Text = scannedValue;
            }
        }
    }
}
