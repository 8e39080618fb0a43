/*
 * Shows the observation sheet's items as a scrolling list in a fragment and hands every user
 * action and lifecycle step to the observation presenter supplied by the hosting activity. The
 * presenter drives the view back through the public methods, such as SetItems, the Notify calls,
 * SetSelectedItem and the button tint setters, most of which switch to the UI thread first.
 * Refine, filter and property buttons open child activities for a result, and an OK result from
 * either goes back to the presenter. A search box and button can be added and removed at run time.
 * Vertical scrolling collapses or expands the refine button header with a short height animation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Animation;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ObservationItemsFragment : AndroidX.Fragment.App.Fragment, IObservationItemsView
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private EditText _searchBox;
        /// <summary>
        /// Request codes let OnActivityResult recognise results from the filter and property
        /// selection screens.
        /// </summary>
        const int RequestCodeFilterItems = 1648;
        const int RequestCodeSelectProperties = 5422;
        /// <summary>
        /// The last scroll delta, as set by OnItemsRecyclerViewScrolled, is kept in these two flags
        /// until the scroll stops.
        /// </summary>
        private bool _didScrollUp;
        private bool _didScrollDown;
        private LinearLayout _searchHolder;
        private Button _searchButton;
        private ImageButton _refineButton;
        private TextView _refineOptionsTextView;
        private RecyclerViewNoAnimations _itemsRecyclerView;
        private LinearLayoutManager _itemsLayoutManager;
        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;
        private ImageButton _filterButton;
        private LinearLayout _refineButtonsLinearLayout;
        private ImageButton _selectPropertiesButton;
        /// <summary>
        /// Not null while a header animation is running, which blocks a new animation from
        /// starting.
        /// </summary>
        private ValueAnimator _headerAnimator;
        /// <summary>
        /// The header's full height. The cast drops any fraction of the pixel value, so 115.5
        /// becomes 115. The scroll logic compares the layout height against this exact value.
        /// </summary>
        private int MaxRefineHeaderHeight => (int)DpConverter.DpToPixels(44);
        private int MinRefineHeaderHeight => 0;

        /// <summary>
        /// Read through Activity on every access, so it needs the fragment to be attached.
        /// </summary>
        public string UserId { get => AppParams.GetUserId(Activity.ApplicationContext); }
        /// <summary>
        /// Read from the hosting activity's launch intent. It is null when the extra is missing.
        /// </summary>
        public string SheetId { get => Activity.Intent.GetStringExtra("SheetId"); }

        /// <summary>
        /// Gets the presenter from the hosting activity on each access, so the fragment holds no
        /// reference of its own. It throws when the activity does not implement
        /// IHasObservationPresenter, and also when Activity is null, because the pattern check then
        /// fails.
        /// </summary>
        private IObservationPresenter Presenter
        {
            get
            {
                if (!(Activity is IHasObservationPresenter phop))
                {
                    throw new ApplicationException("Activity does not implement IHasObservationPresenter");
                }

                return phop.ObservationPresenter;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // attachToRoot is false because the fragment manager adds the returned view to the
            // container itself.
            var view = inflater.Inflate(Resource.Layout.ObservationItemsView, container, false);
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // Runs after OnViewCreated in the fragment lifecycle, so every widget and the adapter
            // are already wired when the presenter first sees this view.
            Presenter.OnCreateObservationItemsView(this);
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            _searchHolder = View.FindViewById<LinearLayout>(Resource.Id.llSearchHolder);
            _refineButton = View.FindViewById<ImageButton>(Resource.Id.btnRefine);
            _refineButton.Click += RefineButtonOnClick;
            _filterButton = View.FindViewById<ImageButton>(Resource.Id.btnFilter);
            _filterButton.Click += FilterButtonOnClick;
            _refineButtonsLinearLayout = View.FindViewById<LinearLayout>(Resource.Id.llRefineButtons);
            _selectPropertiesButton = View.FindViewById<ImageButton>(Resource.Id.btnSelectProperties);
            _selectPropertiesButton.Click += SelectPropertiesButtonOnClick;
            _refineOptionsTextView = View.FindViewById<TextView>(Resource.Id.tvRefinementOptions);
            _itemsRecyclerView = View.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvItems);
            _itemsLayoutManager = new LinearLayoutManager(Activity);
            _itemsRecyclerView.SetLayoutManager(_itemsLayoutManager);
            // The adapter starts with an empty list, so the RecyclerView has an adapter from the
            // start. SetItems later fills it in place.
            _itemsRecyclerAdapter =
                new ListViewSheetItemRecyclerViewAdapter(new List<ListViewSheetItem>(), Presenter, Activity);
            _itemsRecyclerAdapter.ListViewSheetItemClicked += OnListViewSheetItemClicked;
            _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
            // Scroll deltas and scroll stops are routed to the header collapse and expand logic
            // below.
            _itemsRecyclerView.AddOnScrollListener(new ItemsRecyclerViewOnScrollListener(OnItemsRecyclerViewScrolled, OnItemsRecyclerViewScrollStopped));
            // The header starts fully expanded. The scroll stop check only acts when the height
            // equals exactly the maximum or the minimum.
            _refineButtonsLinearLayout.LayoutParameters.Height = MaxRefineHeaderHeight;
            _refineButtonsLinearLayout.RequestLayout();
            _itemsRecyclerView.RequestLayout();
        }

        /// <summary>
        /// The refine dialog needs the activity as an IRefinableView. Without one the click only
        /// logs a warning.
        /// </summary>
        private void RefineButtonOnClick(object sender, EventArgs eventArgs)
        {
            if (!(Activity is IRefinableView rv))
            {
                Log.Warn(m => m("RefineButtonOnClick - Activity does not implement IRefinableView"));
                return;
            }

            Presenter.OpenRefineDialog(rv);
        }

        private void SelectPropertiesButtonOnClick(object sender, EventArgs eventArgs)
        {
            // Prepares the presenter before the property selection activity is launched.
            Presenter.PrepareOpenRefineDialog();
            OpenSelectPropertiesDialog();
        }

        private void OpenSelectPropertiesDialog()
        {
            var intent = Refine.SelectPropertiesActivity.CreateIntent(Activity, false);
            StartActivityForResult(intent, RequestCodeSelectProperties);
        }

        private void FilterButtonOnClick(object sender, EventArgs e)
        {
            OpenItemFilterDialog(false);
        }

        /// <summary>
        /// onlyItemSelection is passed through to the filter activity's intent. The result comes
        /// back to OnActivityResult under RequestCodeFilterItems.
        /// </summary>
        public void OpenItemFilterDialog(bool onlyItemSelection = false)
        {
            var intent = Refine.RefineFilterActivity.CreateIntent(Activity, onlyItemSelection);
            StartActivityForResult(intent, RequestCodeFilterItems);
            Presenter.PrepareOpenRefineDialog();
        }

        public async Task ScanForNavigation()
        {
            // The ZXing scanner is initialised with the application before each scan. The await
            // resumes once the scanning screen returns.
            ZXing.Mobile.MobileBarcodeScanner.Initialize(Activity.Application);
            var scanner = new ZXing.Mobile.MobileBarcodeScanner();
            var result = await scanner.Scan();
            // A null result means no barcode was read, and nothing changes.
            if (result == null)
            {
                return;
            }
            // The code after the await may not run on the UI thread, so the presenter calls are
            // posted to it. PreJumpToBarcodeMatch runs before the jump, and the scanned text is
            // trimmed of surrounding whitespace before matching.
            Activity.RunOnUiThread(() =>
            {
                Presenter.PreJumpToBarcodeMatch(this);
                Presenter.JumpToBarcodeMatch(result.Text.Trim());
            });
        }

        public void ShowMessageDialog(string title, string message, string positiveButtonText, string negativeButtonText,
            Action positiveButtonAction, Action negativeButtonAction)
        {
            // The dialog cannot be cancelled, so it closes only through one of the two buttons.
            // Either action may be null, and that button then only closes the dialog.
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(positiveButtonText,
                    (sender, args) =>
                    {
                        positiveButtonAction?.Invoke();
                    })
                .SetNegativeButton(negativeButtonText,
                    (sender, args) =>
                    {
                        negativeButtonAction?.Invoke();
                    })
                .Create()
                .Show();
        }

        /// <summary>
        /// Builds the search row in code inside _searchHolder: a text box and a FIND button. The
        /// box has width 0 and weight 1, so it fills whatever width the wrap-content button leaves.
        /// RemoveSearchEditText undoes this and relies on both fields set here.
        /// </summary>
        public void ShowSearchEditText()
        {
            _searchBox = new EditText(Activity);
            _searchBox.ContentDescription = "etxtSearch";
            var editTextLayoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent);
            editTextLayoutParams.SetMargins(0, (int)DpConverter.DpToPixels(2), 0,
                (int)DpConverter.DpToPixels(2));
            editTextLayoutParams.Weight = 1f;
            _searchBox.LayoutParameters = editTextLayoutParams;
            _searchHolder.AddView(_searchBox);
            _searchBox.SetPadding(0, (int)DpConverter.DpToPixels(6), 0, (int)DpConverter.DpToPixels(6));
            _searchBox.SetCompoundDrawablesWithIntrinsicBounds(
                ContextCompat.GetDrawable(Activity, Resource.Drawable.ic_action_search), null, null, null);
            _searchBox.SetTextSize(ComplexUnitType.Sp, 17);
            _searchBox.SetTextColor(new Color(ContextCompat.GetColor(Activity, Resource.Color.default_text_color)));
            _searchBox.SetMaxLines(1);
            // The keyboard's Done action raises EditorAction, so pressing it searches just like
            // the FIND button.
            _searchBox.SetImeActionLabel("Find", ImeAction.Done);
            _searchBox.ImeOptions = ImeAction.Done;
            // The filter input variation suits a search field in the on-screen keyboard.
            _searchBox.InputType = InputTypes.TextVariationFilter;
            _searchBox.EditorAction += SearchBoxOnEditorAction;
            _searchButton = new Button(Activity);
            _searchButton.Text = "FIND";
            _searchButton.SetTextColor(
                new Android.Graphics.Color(ContextCompat.GetColor(Activity, Resource.Color.main_button_color)));
            _searchButton.SetBackgroundResource(Resource.Drawable.button_selector);
            _searchButton.SetTextSize(ComplexUnitType.Sp, 18);
            var searchButtonLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                (int)DpConverter.DpToPixels(40));
            searchButtonLayoutParams.SetMargins((int)DpConverter.DpToPixels(5), (int)DpConverter.DpToPixels(5), 0,
                (int)DpConverter.DpToPixels(5));
            _searchButton.LayoutParameters = searchButtonLayoutParams;
            _searchHolder.AddView(_searchButton);
            _searchButton.Click += SearchButtonOnClick;
        }

        private void SearchButtonOnClick(object sender, EventArgs eventArgs)
        {
            JumpToNextMatchAndCloseKeyboard();
        }

        private void SearchBoxOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            JumpToNextMatchAndCloseKeyboard();
        }

        /// <summary>
        /// Hands the current box text to the presenter to find the next match, then hides the
        /// keyboard. The window token comes from the focused view; with nothing focused the token
        /// is null.
        /// </summary>
        private void JumpToNextMatchAndCloseKeyboard()
        {
            Presenter.JumpToNextMatch(this, _searchBox.Text);
            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(Activity.Window.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// Removes every child of the search holder, not only the two views added by
        /// ShowSearchEditText. The keyboard is hidden through the box's token before the fields are
        /// cleared, since _searchBox must still be set here.
        /// </summary>
        public void RemoveSearchEditText()
        {
            _searchHolder.RemoveAllViews();
            var imm = (InputMethodManager)Activity.GetSystemService(Context.InputMethodService);
            imm.HideSoftInputFromWindow(_searchBox.WindowToken, HideSoftInputFlags.None);
            _searchButton.Click -= SearchButtonOnClick;
            _searchBox.EditorAction -= SearchBoxOnEditorAction;
            _searchBox = null;
            _searchButton = null;
        }

        public override void OnResume()
        {
            base.OnResume();
            // Resume and pause are passed to the presenter so it can start or stop work that
            // updates this view.
            Presenter.OnResumeObservationItemsView(this);
        }

        public override void OnPause()
        {
            base.OnPause();
            Presenter.OnPauseObservationItemsView(this);
        }

        /// <summary>
        /// Tells the presenter the view is gone and detaches the click handlers, so the buttons and
        /// the adapter no longer call back into this fragment.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            _refineButton.Click -= RefineButtonOnClick;
            Presenter.OnDestroyObservationItemsView(this);
            if (_refineButton != null)
            {
                _refineButton.Click -= RefineButtonOnClick;
            }

            if (_filterButton != null)
            {
                _filterButton.Click -= FilterButtonOnClick;
            }

            if (_selectPropertiesButton != null)
            {
                _selectPropertiesButton.Click -= SelectPropertiesButtonOnClick;
            }

            if (_itemsRecyclerAdapter != null)
            {
                _itemsRecyclerAdapter.ListViewSheetItemClicked -= OnListViewSheetItemClicked;
            }
        }

        /// <summary>
        /// Adapter notifications must run on the UI thread. The call does nothing if the adapter is
        /// null.
        /// </summary>
        public void NotifyItemRangeChanged(int positionStart, int itemCount)
        {
            Activity.RunOnUiThread(() =>
            {
                _itemsRecyclerAdapter?.NotifyItemRangeChanged(positionStart, itemCount);
            });
        }

        /// <summary>
        /// The adapter's list is replaced before the removal is announced, because RecyclerView
        /// expects the item count to have changed already when NotifyItemRemoved is called.
        /// onAfterRemovedAction runs even when there is no adapter.
        /// </summary>
        public void NotifyItemRemoved(List<ListViewSheetItem> items, int index, Action onAfterRemovedAction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (_itemsRecyclerAdapter != null)
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, false);
                    _itemsRecyclerAdapter.NotifyItemRemoved(index);
                }

                onAfterRemovedAction();
            });
        }

        /// <summary>
        /// Same order as NotifyItemRemoved: new list first, then the insert at index, then the
        /// callback, all on the UI thread.
        /// </summary>
        public void NotifyItemInserted(List<ListViewSheetItem> items, int index, Action onAfterInsertedAction)
        {
            Activity.RunOnUiThread(() =>
            {
                if (_itemsRecyclerAdapter != null)
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, false);
                    _itemsRecyclerAdapter.NotifyItemInserted(index);
                }

                onAfterInsertedAction();
            });
        }

        /// <summary>
        /// Reuses the existing adapter and swaps its items with SetSheetItems(items, true). A new
        /// adapter is created only if none exists. Each step is timed in the debug log. This method
        /// does not switch threads itself.
        /// </summary>
        public void SetItems(List<ListViewSheetItem> items)
        {
            Log.Debug(m => m("SetItems (count: {0})", items.Count));
            Log.Debug(m => m("[SetItems] creating adapter..."));
            using (LogUtils.TimedDebugLog(Log, ms => $"[SetItems] created adapter in {ms} ms."))
            {
                if (_itemsRecyclerAdapter == null)
                {
                    _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(items, Presenter, Activity);
                }
                else
                {
                    _itemsRecyclerAdapter.SetSheetItems(items, true);
                }
            }
            
            // Attaches the adapter only when the RecyclerView has none, so an adapter already set
            // in OnViewCreated is not set again.
            if (_itemsRecyclerView.GetAdapter() == null)
            {
                Log.Debug(m => m("[SetItems] attaching adapter..."));
                using (LogUtils.TimedDebugLog(Log, ms => $"[SetItems] attached adapter in {ms} ms."))
                {
                    _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
                }
            }

            // The presenter is told after the items are in place, so it can select or scroll to an
            // item in the new list.
            Presenter.OnAfterListViewSheetItemsSet(this);
        }

        public void ShowItemNotFoundDialog(string title, string message, string buttonText)
        {
            // A single button with an empty handler; the dialog simply closes when it is pressed.
            new AlertDialog.Builder(Activity).SetMessage(message).SetTitle(title)
                .SetPositiveButton(buttonText, (sender, args) => { }).SetCancelable(false)
                .Show();
        }

        /// <summary>
        /// A null item throws. A missing adapter or layout manager is logged and the call returns
        /// without change.
        /// </summary>
        public void SetSelectedItem(ListViewSheetItem item)
        {
            if (item == null)
            {
                throw new ApplicationException("SetSelectedItem - item cannot be null");
            }
            
            Log.Debug(m => m("SetSelectedItem - item: '{0}'", Presenter.GetDisplayName(item)));

            if (_itemsRecyclerAdapter == null)
            {
                Log.Error(m => m("SetSelectedItem - _itemsRecyclerAdapter is null"));
                return;
            }

            if (_itemsLayoutManager == null)
            {
                Log.Error(m => m("SetSelectedItem - _itemsLayoutManager is null"));
                return;
            }
            
            // ScrollToPositionWithOffset with offset 0 puts the selected row at the top of the
            // visible list. The refinement text is refreshed afterwards.
            var index = _itemsRecyclerAdapter.GetPositionForListViewSheetItem(item);
            SetSelectedItemIndex(index);
            _itemsLayoutManager.ScrollToPositionWithOffset(index, 0);
            UpdateRefinementText();
        }

        /// <summary>
        /// Both the old and the new index are redrawn so the highlight moves. For example, a move
        /// from 3 to 7 rebinds rows 3 and 7. When the indices are equal, the same row is notified
        /// twice.
        /// </summary>
        private void SetSelectedItemIndex(int itemIndex)
        {
            var oldIndex = _itemsRecyclerAdapter.SelectedItemIndex;
            _itemsRecyclerAdapter.SelectedItemIndex = itemIndex;
            _itemsRecyclerAdapter.NotifyItemChanged(oldIndex);
            _itemsRecyclerAdapter.NotifyItemChanged(itemIndex);
        }

        /// <summary>
        /// Forces the adapter to rebind every row. This is used when changes can't be given as
        /// ranges.
        /// </summary>
        public void NotifyListViewDataSetChanged()
        {
            Activity.RunOnUiThread(() =>
            {
                _itemsRecyclerAdapter.NotifyDataSetChanged();
            });
        }

        /// <summary>
        /// Looks up the text view on each call. View is null before OnCreateView and after the view
        /// is destroyed, and then only an error is logged.
        /// </summary>
        public void SetNumberOfItemsText(string text)
        {
            if (View == null)
            {
                Log.Error(m => m("Cannot set Number of items text, Fragment's View is null"));
                return;
            }

            var numOfItemsTextView = View.FindViewById<TextView>(Resource.Id.tvNumberOfItems);
            if (numOfItemsTextView == null)
            {
                Log.Error(m => m("Cannot set Number of items text, numberOfItems TextView not found"));
                return;
            }

            numOfItemsTextView.Text = text;
        }

        /// <summary>
        /// The presenter handles the selection first. The left drawer is then closed only when the
        /// host is an ObservationActivity.
        /// </summary>
        private void OnListViewSheetItemClicked(ListViewSheetItem value, int position)
        {
            Presenter.OnListViewSheetItemClick(this, value);
            var observationActivity = Activity as ObservationActivity;
            if (observationActivity != null)
            {
                observationActivity.CloseLeftDrawer();
            }
        }

        public void UpdateRefinementText()
        {
            var refText = Presenter.PropertiesRefinementText;
            // Null or empty text hides the view completely (Gone), so no blank line takes up space
            // in the layout.
            _refineOptionsTextView.Visibility = string.IsNullOrEmpty(refText) ? ViewStates.Gone : ViewStates.Visible;
            _refineOptionsTextView.Text = refText;
        }

        /// <summary>
        /// Both guards return early with an error log. Otherwise, on the UI thread, the adapter
        /// gets the new list and then the presenter's reload hook runs.
        /// </summary>
        public void ReloadItems(List<ListViewSheetItem> items)
        {
            Log.Debug(m => m("ReloadItems"));
            if (Activity == null)
            {
                Log.Error(m => m("ObservationItemsFragment.ReloadItems - Items not reloaded, Activity is null"));
                return;
            }

            if (_itemsRecyclerAdapter == null)
            {
                Log.Error(m => m("ObservationItemsFragment.ReloadItems - Items not reloaded, Activity is null"));
                return;
            }
            Activity.RunOnUiThread(() =>
            {
                _itemsRecyclerAdapter.SetSheetItems(items, true);
                Presenter.OnAfterReloadListViewSheetItems(this);
            });
        }

        /// <summary>
        /// Tints the refine button with the active colour when isActive is true and with the normal
        /// button colour otherwise. The button is found by id in View, not through the
        /// _refineButton field. Nothing happens when the fragment is not attached to an activity.
        /// </summary>
        public void SetRefineButtonActive(bool isActive)
        {
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    var imageButton = View.FindViewById<ImageButton>(Resource.Id.btnRefine);
                    if (imageButton != null)
                    {
                        var color = new Color(ContextCompat.GetColor(Context, Resource.Color.main_button_color));
                        if (isActive)
                        {
                            color = new Color(ContextCompat.GetColor(Context,
                                Resource.Color.defaults_active));
                        }

                        imageButton.SetColorFilter(color);
                    }
                });
            }
        }

        /// <summary>
        /// Same tinting rule as SetRefineButtonActive, applied to the select properties button
        /// through its field.
        /// </summary>
        public void SetPropertyRefinementButtonActive(bool isActive)
        {
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (_selectPropertiesButton != null)
                    {
                        var color = new Color(ContextCompat.GetColor(Context,
                            Resource.Color.main_button_color));
                        if (isActive)
                        {
                            color = new Color(ContextCompat.GetColor(Context,
                                Resource.Color.defaults_active));
                        }

                        _selectPropertiesButton.SetColorFilter(color);
                    }
                });
            }
        }

        /// <summary>
        /// Same tinting rule, applied to the filter button.
        /// </summary>
        public void SetFilterButtonActive(bool isActive)
        {
            if (Activity != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (_filterButton != null)
                    {
                        var color = new Color(ContextCompat.GetColor(Context, Resource.Color.main_button_color));
                        if (isActive)
                        {
                            color = new Color(ContextCompat.GetColor(Context,
                                Resource.Color.defaults_active));
                        }

                        _filterButton.SetColorFilter(color);
                    }
                });
            }
        }

        /// <summary>
        /// Results from both the filter screen and the property screen end in the same
        /// OnRefineCompleted call, but only for Result.Ok and only if the activity is an
        /// IRefinableView. The base method is always called, whatever the request code.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == RequestCodeFilterItems || requestCode == RequestCodeSelectProperties)
            {
                if (resultCode == (int)Result.Ok)
                {
                    if (Activity is IRefinableView rv)
                    {
                        Presenter.OnRefineCompleted(rv);
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Each scroll event overwrites both flags, so only the last delta before the stop counts.
        /// For example, dy = 12 sets down only, dy = -5 sets up only, and dy = 0 clears both.
        /// </summary>
        private void OnItemsRecyclerViewScrolled(int dy)
        {
            _didScrollDown = dy > 0;
            _didScrollUp = dy < 0;
        }

        /// <summary>
        /// No toggle starts while an animation runs. The header expands only from fully collapsed
        /// and collapses only from fully expanded, so a partly animated height never starts a new
        /// animation. The flags are reset after every stop.
        /// </summary>
        private void OnItemsRecyclerViewScrollStopped()
        {
            if (_headerAnimator == null)
            {
                if (_didScrollUp && _refineButtonsLinearLayout.LayoutParameters.Height == MinRefineHeaderHeight)
                {
                    ExpandRefineHeaderView();
                }
                else if (_didScrollDown && _refineButtonsLinearLayout.LayoutParameters.Height == MaxRefineHeaderHeight)
                {
                    CollapseRefineHeaderView();
                }
            }

            _didScrollUp = false;
            _didScrollDown = false;
        }

        /// <summary>
        /// Animates the header height from its current value down to 0 over 200 ms. Each frame lays
        /// out both the header and the list, so the list grows into the freed space. The animator
        /// field is cleared on the final frame, which allows the next toggle.
        /// </summary>
        private void CollapseRefineHeaderView()
        {
            _headerAnimator =
                ValueAnimator.OfInt(_refineButtonsLinearLayout.LayoutParameters.Height, MinRefineHeaderHeight);
            _headerAnimator.Update += (sender, e) =>
            {
                var value = (int)e.Animation.AnimatedValue;
                _refineButtonsLinearLayout.LayoutParameters.Height = value;
                _refineButtonsLinearLayout.RequestLayout();
                _itemsRecyclerView.RequestLayout();
                if (value == MinRefineHeaderHeight)
                {
                    _headerAnimator = null;
                }
            };
            _headerAnimator.SetDuration(200);
            _headerAnimator.Start();
        }

        /// <summary>
        /// Mirrors CollapseRefineHeaderView, animating up to MaxRefineHeaderHeight and clearing the
        /// animator field when that value is reached.
        /// </summary>
        private void ExpandRefineHeaderView()
        {
            _headerAnimator =
                ValueAnimator.OfInt(_refineButtonsLinearLayout.LayoutParameters.Height, MaxRefineHeaderHeight);
            _headerAnimator.Update += (sender, e) =>
            {
                var value = (int)e.Animation.AnimatedValue;
                _refineButtonsLinearLayout.LayoutParameters.Height = value;
                _refineButtonsLinearLayout.RequestLayout();
                _itemsRecyclerView.RequestLayout();
                if (value == MaxRefineHeaderHeight)
                {
                    _headerAnimator = null;
                }
            };
            _headerAnimator.SetDuration(200);
            _headerAnimator.Start();
        }

        /// <summary>
        /// Adapts RecyclerView scroll callbacks to the two delegates. Only the vertical delta is
        /// passed on.
        /// </summary>
        private class ItemsRecyclerViewOnScrollListener : RecyclerView.OnScrollListener
        {
            public delegate void OnScrolledDelegate(int dy);

            public delegate void OnScrollStoppedDelegate();

            private readonly OnScrolledDelegate _onScrolledDelegate;
            private readonly OnScrollStoppedDelegate _onScrollStoppedDelegate;

            public ItemsRecyclerViewOnScrollListener(OnScrolledDelegate onScrolledDelegate,
                OnScrollStoppedDelegate onScrollStoppedDelegate)
            {
                _onScrolledDelegate = onScrolledDelegate;
                _onScrollStoppedDelegate = onScrollStoppedDelegate;
            }

            public override void
                OnScrolled(RecyclerView recyclerView, int dx,
                    int dy)
            {
                _onScrolledDelegate?.Invoke(dy);
            }

            /// <summary>
            /// Settling counts as stopped, so after a fling the header reacts as soon as the finger
            /// lifts, without waiting for the list to come to rest. Idle may then raise the
            /// callback a second time for the same gesture.
            /// </summary>
            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                if (newState == RecyclerView.ScrollStateIdle || newState == RecyclerView.ScrollStateSettling)
                {
                    _onScrollStoppedDelegate?.Invoke();
                }
            }
        }
    }
}
