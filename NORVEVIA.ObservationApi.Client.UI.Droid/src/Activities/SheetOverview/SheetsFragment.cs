/*
 * Shows the sheets of the selected trial in a RecyclerView, either grouped by location or as one
 * flat list, and acts as the Android view for an ISheetOverviewPresenter. The presenter is created
 * in OnCreate and pushes data back through SetSheets, dialogs and LoadSheetsInBackground, which
 * runs loading work on an AsyncTask with the host activity's progress bar shown. Taps open a
 * sheet, long presses open a popup of per-sheet actions, and a contextual action mode lets several
 * sheets be selected for synchronisation or removal. Results from the add-sheet wizard trigger a
 * reload and then jump straight into the new sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.FloatingActionButton;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using static NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview.SheetsActivity;
using Environment = System.Environment;
using Fragment = AndroidX.Fragment.App.Fragment;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// Fragment that is also the action-mode callback, so SwitchToSheetSelectionMode can pass
    /// itself to StartActionMode and receive the contextual menu events below.
    /// </summary>
    public class SheetsFragment : Fragment, ISheetOverviewView, Android.Views.ActionMode.ICallback
    {
        /// <summary>
        /// Keys into Arguments; the trial id can be rewritten later by the TrialId setter and by
        /// UpdateTrial.
        /// </summary>
        private const string ParameterTrialId = "TrialId";
        private const string ParameterShowSheetGrouped = "ShowSheetsGrouped";
        /// <summary>
        /// Only RequestCodeAddSheet is checked in OnActivityResult; results for RequestCodeObserve
        /// fall through to the base handler.
        /// </summary>
        private const int RequestCodeAddSheet = 1300;
        private const int RequestCodeObserve = 1310;

        private const int MenuItemIdSheetDetails = 1313;
        private const int MenuItemIdDeleteSheet = 1414;
        /// <summary>
        /// Settings is added to the options menu with order 100, placing it after the presenter's
        /// items, which are added first in OnCreateOptionsMenu.
        /// </summary>
        private const int MenuItemIdSettings = 7001;
        private const int MenuOrderSettings = 100;
        /// <summary>
        /// Blocks repeated taps on the add button from opening several wizards; it is cleared in
        /// OnResume when this screen comes back into view.
        /// </summary>
        private bool _addActionInProgress;

        private SearchView _searchView;
        private IMenuItem _searchViewMenuItem;

        private ISheetOverviewPresenter _presenter;

        private FloatingActionButton _addSheetButton;
        private FloatingActionButton _deepSearchButton;

        private AppCompatTextView _txtEmptySheets;
        /// <summary>
        /// Id of a newly added sheet, kept until the next SetSheets call opens it and then clears
        /// it.
        /// </summary>
        private string _sheetIdToNavigateAfterReload;
        /// <summary>
        /// Set when OnActivityResult has already asked the presenter to reload, so OnResume skips
        /// its own Presenter.OnResume call once and then resets the flag.
        /// </summary>
        private bool _navigatedToSheetFromAddSheet;

        private RecyclerView _sheetsRecyclerView;
        private SheetRecyclerAdapterBase _sheetsRecyclerAdapter;
        private ActionMode _actionMode;

        private const int MoreActionDetails = 3321;
        private const int MoreActionDelete = 3324;
        private const int MoreActionSelect = 3345;

        /// <summary>
        /// Sheet and location of the current long-press popup; both are cleared when the popup is
        /// dismissed, and the menu handler ignores clicks when the sheet id is empty.
        /// </summary>
        private string _moreActionSheetId;
        private string _moreActionLocationId;
        /// <summary>
        /// At most one loading task is kept here; LoadSheetsInBackground cancels any existing one
        /// before creating the next.
        /// </summary>
        private LoadSheetsAsyncTask _loadSheetsAsyncTask;

        public SheetsFragment()
        {
        }

        /// <summary>
        /// Reads Arguments, so it requires the fragment to have been built through Create; the
        /// default is grouped display when the flag is absent.
        /// </summary>
        public string UserId => AppParams.GetUserId(Context.ApplicationContext);
        public bool ShowSheetsGroupedByLocation => Arguments.GetBoolean(ParameterShowSheetGrouped, true);

        /// <summary>
        /// The setter writes straight into Arguments, so the new id is what later reads return.
        /// </summary>
        public string TrialId
        {
            get => Arguments.GetString(ParameterTrialId);
            set
            {
                Arguments.PutString(ParameterTrialId, value);
                GCHelper.CollectOnNougat();
            }
        }

        /// <summary>
        /// Throws until OnCreate has created the presenter, so no presenter-backed member may run
        /// before that.
        /// </summary>
        public ISheetOverviewPresenter Presenter
        {
            get
            {
                if (_presenter == null)
                {
                    throw new ApplicationException("Presenter cannot be null");
                }
                return _presenter;
            }
            set => _presenter = value;
        }

        /// <summary>
        /// Stores both parameters in a Bundle so they come back when Android recreates the
        /// fragment.
        /// </summary>
        public static SheetsFragment Create(string trialId, bool showSheetsGrouped)
        {
            var arguments = new Bundle();
            arguments.PutString(ParameterTrialId, trialId);
            arguments.PutBoolean(ParameterShowSheetGrouped, showSheetsGrouped);

            return new SheetsFragment
            {
                Arguments = arguments
            };
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CreateSheetOverviewPresenter();
        }

        /// <summary>
        /// Throws when the context manager has no default context, since every presenter call in
        /// this fragment depends on one.
        /// </summary>
        private void CreateSheetOverviewPresenter()
        {
            var apiContext = ObservationApiContextManager.Instance.GetDefaultContext();
            if (apiContext == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = apiContext.CreateSheetOverviewPresenter();
        }

        /// <summary>
        /// Enables the options menu and hides the empty-state text at first; SetSheets later
        /// decides whether it is shown.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var fragmentView = inflater.Inflate(Resource.Layout.SheetsFragmentView, container, false);
            HasOptionsMenu = true;

            _txtEmptySheets = fragmentView.FindViewById<AppCompatTextView>(Resource.Id.txtEmptySheets);
            _txtEmptySheets.Text = Presenter.NoTrialSelectedMessage;
            _txtEmptySheets.Visibility = ViewStates.Gone;

            _sheetsRecyclerView = fragmentView.FindViewById<RecyclerView>(Resource.Id.rvSheets);

            _addSheetButton = fragmentView.FindViewById<FloatingActionButton>(Resource.Id.btnAddSheet);
            // Adds a sheet without a preselected location; the header button in the grouped
            // adapter passes one through OnAddSheetClicked.
            _addSheetButton.Click += (sender, e) =>
                {
                    if (_addActionInProgress)
                        return;

                    _addActionInProgress = true;

                    var intent = AddSheetWizardActivity.CreateIntent(Activity, TrialId, null);
                    StartActivityForResult(intent, RequestCodeAddSheet);
                };

            _deepSearchButton = fragmentView.FindViewById<FloatingActionButton>(Resource.Id.btnDeepSearch);
            _deepSearchButton.Click += (sender, e) => StartActivity(DeepSearchActivity.CreateIntent(Activity));
            
            // Flat list mode paints the container and the list white.
            if (!ShowSheetsGroupedByLocation)
            {
                fragmentView.FindViewById(Resource.Id.content).SetBackgroundColor(Color.White);
                _sheetsRecyclerView.SetBackgroundColor(Color.White);
            }

            return fragmentView;
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        /// <summary>
        /// When the wizard returns a sheet id, the presenter reloads here and the id is saved so
        /// SetSheets can open the sheet once the new list is shown.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode == RequestCodeAddSheet && resultCode == (int)Result.Ok)
            {
                var sheetId = data?.GetStringExtra("sheetId");
                if (!string.IsNullOrEmpty(sheetId))
                {
                    Presenter.OnResume(this);
                    _sheetIdToNavigateAfterReload = sheetId;
                    _navigatedToSheetFromAddSheet = true;
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// Opens the location editor only if the presenter allows editing; otherwise the click does
        /// nothing.
        /// </summary>
        private void OnEditLocationButtonClicked(string locationId)
        {
            if(Presenter.EditLocationsAllowed)
            {
                var intent = NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations.EditLocationActivity.CreateIntent(Activity, UserId, locationId, TrialId);
                StartActivity(intent);
            }
        }

        /// <summary>
        /// Removes the old adapter and hides the add button first, so the previous trial's sheets
        /// and button are not shown while the presenter reloads for the new trial id.
        /// </summary>
        internal void UpdateTrial(string trialId)
        {
            if (_sheetsRecyclerView != null)
            {
                _sheetsRecyclerView.SetAdapter(null);
            }

            _sheetsRecyclerAdapter = null;
            SetAddSheetButtonVisible(false);

            Arguments.PutString(ParameterTrialId, trialId);
            Presenter.ReloadSheets();

            ObservationApiContextManager.Instance.GetDefaultContext().AnalyticsHelper
                                         .TrackEvent(AnalyticsConstants.Events.TrialSelected.Name);

            GCHelper.CollectOnNougat();
        }

        /// <summary>
        /// Relies on the adapter set in SetSheets; the cast assumes the RecyclerView holds a
        /// SheetRecyclerAdapterBase.
        /// </summary>
        private void NotifyListViewDataSetChanged()
        {
            //this is necessary when the filter is not empty and we must update the item view that was changed
            //otherwise (filter empty) it works fine without it
            Activity.RunOnUiThread(() =>
            {
                ((SheetRecyclerAdapterBase)_sheetsRecyclerView.GetAdapter()).NotifyDataSetChanged();
            });
        }
        
        /// <summary>
        /// The flag is cleared before anything else so the add button works again after returning
        /// from the wizard.
        /// </summary>
        public override void OnResume()
        {
            _addActionInProgress = false;
            base.OnResume();

            Log.Debug(m => m("OnResume"));

            // The layout manager is attached once, on the first resume, and kept after that.
            if (_sheetsRecyclerView.GetLayoutManager() == null)
            {
                _sheetsRecyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            }

            // The switch is on the settings screen, which is opened over this one, so it is read
            // again each time this screen comes back.
            _deepSearchButton.Visibility = ObservationApiContextManager.Instance.GetDefaultContext().Settings.ShowDeepSearchButtonInSheetsView
                ? ViewStates.Visible
                : ViewStates.Gone;

            // After a successful add, OnActivityResult already triggered the reload, so a second
            // one is skipped here.
            if (!_navigatedToSheetFromAddSheet)
            {
                Presenter.OnResume(this);
            }
            _navigatedToSheetFromAddSheet = false;
        }
        
        /// <summary>
        /// The presenter is told after base teardown so it can drop its reference to this view.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            Presenter.OnDestroy(this);

            Log.Debug(m => m("OnDestroy"));
        }

        /// <summary>
        /// Collapses any open search before the presenter is paused.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            Log.Debug(m => m("OnPause"));

            Activity.RunOnUiThread(CloseSearchView);
            GCHelper.CollectOnNougat();
            Presenter.OnPause(this);
        }

        /// <summary>
        /// Builds a new adapter on every call. Grouped mode wires the location edit and add-sheet
        /// events; flat mode shows only the first group's sheets, or an empty list when there is
        /// none. Click handlers are attached to whichever adapter was chosen.
        /// </summary>
        public void SetSheets(List<SheetGroup> groupedSheets)
        {
            Activity.RunOnUiThread(() =>
            {
                if (ShowSheetsGroupedByLocation)
                {
                    var adapter = new SheetsRecyclerAdapter(this, groupedSheets);
                    adapter.OnEditLocationClickListener += OnEditLocationButtonClicked;
                    adapter.OnAddSheetClickListener += OnAddSheetClicked;
                    _sheetsRecyclerAdapter = adapter;
                }
                else
                {
                    var sheets = groupedSheets?.FirstOrDefault()?.Sheets ?? new List<Sheet>();
                    var adapter = new SimpleSheetsRecyclerAdapter(this, sheets);
                    _sheetsRecyclerAdapter = adapter;
                }

                _sheetsRecyclerView.SetAdapter(_sheetsRecyclerAdapter);
                _sheetsRecyclerAdapter.OnSheetClickListener += OnSheetClicked;
                _sheetsRecyclerAdapter.OnSheetLongClickListener += OnSheetLongClicked;

                // A fresh adapter is unfiltered, so the search view is collapsed to match.
                CloseSearchView();

                // The no-trial message appears only when no trial is selected, no groups came back
                // and the presenter has no trials; for example TrialId null, 0 groups and an empty
                // Trials array shows it, while any one trial keeps the list visible.
                if (TrialId == null && groupedSheets.Count == 0 && (Presenter.Trials == null || Presenter.Trials.Length == 0))
                {
                    ShowNoTrialMessage();
                }
                else
                {
                    HideMessage();
                }

                // go back to selected sheet if available
                if (!string.IsNullOrEmpty(_sheetIdToNavigateAfterReload))
                {
                    NavigateToSheet(_sheetIdToNavigateAfterReload);
                }
                _sheetIdToNavigateAfterReload = null;
            });
        }

        /// <summary>
        /// Any running action mode is ended first so the popup and the multi-select mode are never
        /// open together.
        /// </summary>
        private void OnSheetLongClicked(View view, string sheetId, string locationId)
        {
            if (_actionMode != null)
            {
                _actionMode.Finish();
            }

            _moreActionSheetId = sheetId;
            _moreActionLocationId = locationId;
            var popup = new PopupMenu(Context, view);
            // Synchronize has order 0 and the other entries order 1, so it is listed first; Delete
            // is offered only for sheets the adapter reports as new.
            popup.Menu.Add(0, MoreActionSelect, 0, "Synchronize");
            popup.Menu.Add(0, MoreActionDetails, 1, Presenter.SheetDetailsText);
            if (_sheetsRecyclerAdapter.GetSheet(sheetId, locationId).IsNew)
            {
                popup.Menu.Add(0, MoreActionDelete, 1, Presenter.DeleteSheetText);
            }
            popup.MenuItemClick += OnSheetMoreMenuItemClicked;
            popup.DismissEvent += OnSheetMoreMenuDismissed;
            popup.Show();
        }

        private void OnSheetMoreMenuDismissed(object sender, PopupMenu.DismissEventArgs args)
        {
            _moreActionSheetId = null;
            _moreActionLocationId = null;
        }

        /// <summary>
        /// Acts on the ids saved when the popup opened, not on the menu item itself.
        /// </summary>
        private void OnSheetMoreMenuItemClicked(object sender, PopupMenu.MenuItemClickEventArgs args)
        {
            if (string.IsNullOrEmpty(_moreActionSheetId))
            {
                return;
            }

            // Grouped adapters need a location to find a sheet, so an empty location id is
            // accepted only by the flat adapter.
            if (string.IsNullOrEmpty(_moreActionLocationId) && !(_sheetsRecyclerAdapter is SimpleSheetsRecyclerAdapter))
            {
                return;
            }

            switch (args.Item.ItemId)
            {
                case MoreActionDelete:
                    // The sheet is looked up again, and deletion is skipped if it is no longer in
                    // the adapter.
                    var sheet = _sheetsRecyclerAdapter.GetSheet(_moreActionSheetId, _moreActionLocationId);
                    if (sheet != null)
                    {
                        Presenter.DeleteSheet(sheet);
                    }
                    break;

                case MoreActionDetails:
                    var intent = SheetDetailsActivity.CreateIntent(Activity, _moreActionSheetId);
                    StartActivity(intent);
                    break;

                case MoreActionSelect:
                    // Starts multi-select with this sheet already chosen.
                    SwitchToSheetSelectionMode(_moreActionSheetId);
                    break;
            }
        }

        /// <summary>
        /// Called from a group header in grouped mode, so the wizard opens with that location
        /// preselected.
        /// </summary>
        private void OnAddSheetClicked(string locationId)
        {
            if (Presenter.AddSheetsAllowedForTrial)
            {
                var intent = AddSheetWizardActivity.CreateIntent(Activity, TrialId, locationId);
                StartActivityForResult(intent, RequestCodeAddSheet);
            }
        }

        /// <summary>
        /// Expired sheets are not opened; the presenter shows its message instead.
        /// </summary>
        private void OnSheetClicked(string sheetId, string locationId)
        {
            var sheet = _sheetsRecyclerAdapter.GetSheet(sheetId, locationId);

            if (Presenter.IsSheetExpired(sheet))
            {
                Presenter.ShowExpiredSheetMessage(sheet);
                return;
            }

            NavigateToSheet(sheet.SheetId);
        }
        
        /// <summary>
        /// Swaps the list for the empty-state text; HideMessage restores the list.
        /// </summary>
        private void ShowNoTrialMessage()
        {
            _txtEmptySheets.Text = Presenter.NoTrialSelectedMessage; 
            _txtEmptySheets.Visibility = ViewStates.Visible; 
            _sheetsRecyclerView.Visibility = ViewStates.Gone;
        }

        private void HideMessage()
        {
            _txtEmptySheets.Visibility = ViewStates.Gone;
            _sheetsRecyclerView.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Keeps the screen on while synchronising and shows a non-cancelable spinner dialog. The
        /// returned wrapper clears that flag again when it is disposed.
        /// </summary>
        public ISynchronisationDialog CreateSynchronisationDialog(string title, string message, Action cancelAction)
        {
            Activity.RunOnUiThread(SetKeepScreenOnFlag);

            var progressDialog = new ProgressDialog(Activity);
            progressDialog.SetProgressStyle(ProgressDialogStyle.Spinner);
            progressDialog.SetMessage(message);
            progressDialog.SetTitle(title);
            progressDialog.Indeterminate = true;
            progressDialog.SetCancelable(false);
            // A placeholder handler is needed for the button to exist; the real one is attached
            // after Show, because the dialog's button is only available then.
            progressDialog.SetButton((int)DialogButtonType.Neutral, "Cancel",
                (sender, args) => { });
            progressDialog.Show();

            // we need to override clicklistener to prevent the dialog from dismissing
            //http://stackoverflow.com/questions/2620444/how-to-prevent-a-dialog-from-closing-when-a-button-is-clicked
            progressDialog.GetButton((int)DialogButtonType.Neutral).Click += (sender, args) =>
            {
                cancelAction();
            };
            
            return new SynchronisationDialog(Activity, progressDialog, NotifyDisposedAction.Create(() =>
            {
                Activity.RunOnUiThread(ClearKeepScreenOnFlag);
                GCHelper.CollectOnNougat();
            }));
        }

        private void SetKeepScreenOnFlag()
        {
            Activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
        }
        
        private void ClearKeepScreenOnFlag()
        {
            Activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
        }
        
        /// <summary>
        /// Neither button closes through Back or an outside tap because the dialog is not
        /// cancelable; a null negative action is allowed, a null positive action is not.
        /// </summary>
        public void CreateConfirmationDialog(string title, string message, Action positiveAction, Action negativeAction)
        {
            var builder = new Android.App.AlertDialog.Builder(Activity);
            builder.SetTitle(title);
            builder.SetMessage(message);
            builder.SetPositiveButton("Yes", (sender, args) => positiveAction());
            builder.SetNegativeButton("No", (sender, args) => negativeAction?.Invoke());
            builder.SetCancelable(false);
            builder.Show();
        }

        public void ShowUnableToSynchronize(string message)
        {
            Toast.MakeText(Activity, message, ToastLength.Short)
                .Show();
        }

        /// <summary>
        /// Posted to the UI thread so the presenter can call it from a background thread; a null OK
        /// action only closes the dialog.
        /// </summary>
        public void ShowErrorDialog(string title, string message, string buttonText, Action okButtonAction)
        {
            Activity.RunOnUiThread(() =>
                new Android.App.AlertDialog.Builder(Activity)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetCancelable(false)
                    .SetPositiveButton(buttonText, (sender, args) => { okButtonAction?.Invoke(); })
                    .Show());
        }

        /// <summary>
        /// Does nothing before the options menu has been created.
        /// </summary>
        private void CloseSearchView()
        {
            if (_searchView != null && _searchViewMenuItem != null)
            {
                _searchViewMenuItem.CollapseActionView();
            }
        }
        
        /// <summary>
        /// The search menu is inflated first and the presenter adds its items next, then Settings
        /// is appended.
        /// </summary>
        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
                       
            inflater.Inflate (Resource.Menu.SearchMenu, menu);
            Presenter.CreateMenu(new WrappedMenu(menu));
            // Settings is offered on both hosts of this fragment (the trials screen and the simple
            // sheet overview), after the presenter's items.
            menu.Add(0, MenuItemIdSettings, MenuOrderSettings, "Settings");
            _searchViewMenuItem = menu.FindItem(Resource.Id.action_search);
            var v = _searchViewMenuItem.ActionView;
            _searchView = (SearchView)v;

            // Every keystroke filters the current adapter, so the search only works once SetSheets
            // has set one.
            _searchView.QueryTextChange += (s, e) =>
            {
                _sheetsRecyclerAdapter.Filter.InvokeFilter(e.NewText);
            }; 
            // Submitting only hides the keyboard; filtering already happened while typing.
            _searchView.QueryTextSubmit += (s, e) => {
                _searchView.ClearFocus();
                e.Handled = true;
            }; 
        }

        /// <summary>
        /// Settings is handled here; all other items go to the base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == MenuItemIdSettings)
            {
                StartActivity(SettingsActivity.CreateIntent(Activity));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The presenter is notified before the observation screen opens, and the adapter tells
        /// that screen whether this is the first sheet in the list.
        /// </summary>
        public void NavigateToSheet(string sheetId)
        {
            Presenter.BeforeNavigateToSheet(sheetId);

            var isFirstSheet = _sheetsRecyclerAdapter.IsFirstSheet(sheetId);
            var intent = Observation.ObservationActivity.NewInstance(Activity, sheetId, isFirstSheet);
            StartActivityForResult(intent, RequestCodeObserve);
        }

        /// <summary>
        /// Runs on the UI thread; a NullReferenceException, such as from a call before OnCreateView
        /// has set the button, is logged instead of thrown.
        /// </summary>
        public void SetAddSheetButtonVisible(bool visible)
        {
            Activity.RunOnUiThread(() =>
            {
	            try
	            {
		            _addSheetButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
	            }
	            catch (NullReferenceException e)
	            {
		            Log.Error(m => m("SheetsFragment - SetAddSheetButtonVisible"));
		            Log.Fatal(m => m(e.Message));
	            }
            });
        }

        /// <summary>
        /// Only the trials host refreshes its trial list after synchronisation; other hosts do
        /// nothing.
        /// </summary>
        public void OnAfterSyncFinished()
        {
            if (Activity is TrialsActivity trialsActivity)
            {
                trialsActivity.RefreshTrials();
            }
        }

        public void BackToLoginScreen()
        {
            ((IObservationApp)Activity.Application).NavigateUpToLoginActivity(Activity);
        }

        public void SwitchToSheetSelectionMode()
        {
            SwitchToSheetSelectionMode(null);
        }

        /// <summary>
        /// The adapter enters selection mode with the given sheet chosen (or none for null), then
        /// the action mode starts with this fragment as its callback.
        /// </summary>
        public void SwitchToSheetSelectionMode(string sheetId)
        {
            _sheetsRecyclerAdapter.SetSelectionModeEnabled(true, sheetId);
            _actionMode = Activity.StartActionMode(this);
        }

        /// <summary>
        /// Reloads by running the presenter's resume logic again.
        /// </summary>
        public void RefreshSheets()
        {
            Presenter.OnResume(this);
        }

        /// <summary>
        /// Runs backgroundActions in order on a worker thread, wrapping preExecute and postExecute
        /// so the host's progress bar is shown before and hidden after.
        /// </summary>
        public void LoadSheetsInBackground(Action preExecute, Action postExecute, 
                                                        params Action<Func<bool>>[] backgroundActions)
        {
            // Cancelling clears the field, so the check below always creates a new task here.
            if (_loadSheetsAsyncTask != null)
            {
                CancelLoadSheetsBackgroundTask();
            }
            
            if (_loadSheetsAsyncTask == null)
            {
                _loadSheetsAsyncTask =
                    new LoadSheetsAsyncTask(this,() =>
                        {
                            SetShowProgressBarVisible(true);
                            preExecute?.Invoke();
                        }, 
                        backgroundActions, 
                        () =>
                        {
                            SetShowProgressBarVisible(false);
                            postExecute?.Invoke();
                        });

                // AsyncTask.Execute is called on the UI thread, and only if the task is not
                // already running.
                Activity.RunOnUiThread(() =>
                 {
                     var status = _loadSheetsAsyncTask.GetStatus();
                     if (status != AsyncTask.Status.Running)
                     {
                         _loadSheetsAsyncTask.Execute();
                     }
                 });
            }
        }

        /// <summary>
        /// Asks the running task to stop, interrupting it if needed, and forgets it right away so
        /// the next load creates a new task.
        /// </summary>
        public void CancelLoadSheetsBackgroundTask()
        {
            _loadSheetsAsyncTask?.Cancel(true);
            OnLoadSheetsTaskCancelled();
        }

        public void OnLoadSheetsTaskCancelled()
        {
            _loadSheetsAsyncTask = null;
        }

        /// <summary>
        /// Shows the trial name as the action bar title; it requires the host to be an
        /// AppCompatActivity.
        /// </summary>
        public void SetFilteredTrialName(string name)
        {
            Activity.RunOnUiThread(() =>
            {
                ((AndroidX.AppCompat.App.AppCompatActivity) Activity).SupportActionBar.Title = name;
            });
        }

        /// <summary>
        /// Either host activity type may show the progress indicator; any other host shows nothing.
        /// </summary>
        private void SetShowProgressBarVisible(bool visible)
        {
            var trialsActivity = Activity as TrialsActivity;
            if (trialsActivity != null)
            {
                trialsActivity.SetProgressEnabled(visible);
            }

            var sheetsActivity = Activity as SheetsActivity;
            if (sheetsActivity != null)
            {
                sheetsActivity.SetProgressEnabled(visible);
            }
        }

        
        /// <summary>
        /// Sync-and-remove with nothing selected falls back to a plain synchronisation of all
        /// sheets. With a selection it asks first, then marks them Final, so they are removed after
        /// syncing.
        /// </summary>
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            if (item.ItemId == Resource.Id.sync_remove)
            {
                var selectedSheetIds = _sheetsRecyclerAdapter.SelectedSheetIds;
                if (!selectedSheetIds.Any())
                {
                    SynchronizeSheetsImpl();
                    NotifyListViewDataSetChanged();
                    mode.Finish();
                    return true;
                }

                // synchronize & remove sheets
                // confirmation before deleting sheets
                var builder = new Android.App.AlertDialog.Builder(Activity);
                builder.SetTitle("Synchronize & remove sheets");
                // The count picks the noun; one selected sheet reads "remove 1 sheet", three read
                // "remove 3 sheets".
                builder.SetMessage(string.Format("Are you sure you want to synchronize and remove {0} {1}?",
                                                    selectedSheetIds.Count,
                                                    (selectedSheetIds.Count == 1 ? "sheet" : "sheets")));
                builder.SetPositiveButton("Yes", (sender, args) =>
                {
                    SynchronizeSheetsImpl(SheetSynchronisationState.Final, selectedSheetIds);
                    
                    NotifyListViewDataSetChanged();
                    mode.Finish();
                });
                // Choosing No keeps the action mode open so the selection can be changed.
                builder.SetNegativeButton("No", (sender, args) =>
                    {
                        NotifyListViewDataSetChanged();
                    });
                builder.SetCancelable(false);
                builder.Show();
                return true;
            }
            
            if (item.ItemId == Resource.Id.sync)
            {
                // Plain sync marks each selected sheet Synchronize and ends the mode.
                var selectedSheetIds = _sheetsRecyclerAdapter.SelectedSheetIds;
                // regular synchronization of selected sheets
                SynchronizeSheetsImpl(SheetSynchronisationState.Synchronize, selectedSheetIds);
                
                NotifyListViewDataSetChanged();
                mode.Finish();
                return true;
            }
            
            // Any other item just ends the action mode.
            mode.Finish();
            return true;
        }
        
        /// <summary>
        /// Every state is reset before the chosen ids are marked, so marks from an earlier run do
        /// not carry over; with no ids only the reset happens before synchronising.
        /// </summary>
        private void SynchronizeSheetsImpl(SheetSynchronisationState state = SheetSynchronisationState.None,
            IEnumerable<string> selectedSheetIds = null)
        {
            //prepare selection and synchronize
            Presenter.ResetSheetSynchronizationStates();
            foreach (var sheetId in selectedSheetIds ?? Enumerable.Empty<string>())
            {
                Presenter.ChangeSheetSynchronizationState(sheetId, state);
            }
            
            Presenter.Synchronize(this);
        }
        
        /// <summary>
        /// Returning false when no adapter exists stops the action mode from starting; otherwise
        /// selection is enabled if SwitchToSheetSelectionMode did not already do it.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            if (_sheetsRecyclerAdapter == null)
            {
                return false;
            }

            if (!_sheetsRecyclerAdapter.SelectionModeEnabled)
            {
                _sheetsRecyclerAdapter.SetSelectionModeEnabled(true);
            }
            
            mode.MenuInflater.Inflate(Resource.Menu.CABSheetOverview, menu);
            return true;
        }
        
        /// <summary>
        /// Leaving the action mode always turns selection off and forgets the mode, so
        /// OnSheetLongClicked does not try to finish it again.
        /// </summary>
        public void OnDestroyActionMode(ActionMode mode)
        {
            _sheetsRecyclerAdapter.SetSelectionModeEnabled(false);
            _actionMode = null;
        }

        /// <summary>
        /// The contextual menu does not change after creation, so false tells Android nothing was
        /// updated.
        /// </summary>
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return false;
        }

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs the fragment's loading actions off the UI thread; preExecute and postExecute run on
        /// the UI thread around them.
        /// </summary>
        private class LoadSheetsAsyncTask : AsyncTask<object, object, object>
        {
            private SheetsFragment _fragment;
            private Action _preExecute;
            private Action _postExecute;
            private Action<Func<bool>>[] _backgroundActions;

            public LoadSheetsAsyncTask(SheetsFragment fragment, Action preExecute, Action<Func<bool>>[] backgroundActions, Action postExecute)
            {
                _fragment = fragment;
                _preExecute = preExecute;
                _postExecute = postExecute;
                _backgroundActions = backgroundActions;
            }
            
            /// <summary>
            /// Actions run one after another, each receiving a callback to check for cancellation;
            /// after a cancel the current action finishes and the rest are skipped. For example,
            /// three actions with a cancel during the first run only the first.
            /// </summary>
            protected override object RunInBackground(params object[] @params)
            {
                foreach (var backgroundAction in _backgroundActions)
                {
                    backgroundAction(GetIsCancelled);
                    if (IsCancelled)
                    {
                        break;
                    }
                }

                return null;
            }

            private bool GetIsCancelled()
            {
                return IsCancelled;
            }

            /// <summary>
            /// AsyncTask calls this only for tasks that were not cancelled, so a cancelled load
            /// leaves postExecute unrun.
            /// </summary>
            protected override void OnPostExecute(object result)
            {
                _postExecute?.Invoke();
            }

            protected override void OnPreExecute()
            {
                _preExecute?.Invoke();
            }
        }
    }
}
