using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.AppCompat.App;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// The sheet overview after sign-in: the user's trials above, with "All sheets" first, and a
    /// SheetsFragment below showing the sheets of the trial picked, grouped by location. The
    /// fragment owns the synchronise menu and dialog; this screen only reloads the trials after a
    /// synchronisation.
    /// </summary>
    [Activity(Label = "Trials", Theme = "@style/ObsApi")]
    public class TrialsActivity : AppCompatActivity, ITrialsView
    {
        private const string TagSheetsFragment = "SheetsFragment";
        private const string TagTipsDialog = "TipsDialog";

        private ITrialsPresenter _presenter;
        private ListView _trialsListView;
        private TextView _txtNoTrials;
        private ProgressBar _progressBar;

        /// <summary>
        /// The trials in list order; the first row is "All sheets", kept as null as the presenter
        /// expects.
        /// </summary>
        private List<TrialViewModel> _shownTrials = new List<TrialViewModel>();

        public string UserId => AppParams.GetUserId(this);

        private SheetsFragment SheetsFragment => SupportFragmentManager.FindFragmentByTag(TagSheetsFragment) as SheetsFragment;

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(TrialsActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.TrialsActivityView);
            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));

            _progressBar = FindViewById<ProgressBar>(Resource.Id.pbLoading);
            _txtNoTrials = FindViewById<TextView>(Resource.Id.txtNoTrials);
            _trialsListView = FindViewById<ListView>(Resource.Id.lvTrials);
            _trialsListView.ItemClick += OnTrialClicked;

            _presenter = ObservationApiContextManager.Instance.GetDefaultContext().CreateTrialsPresenter();

            // A recreated activity finds its fragment again in the fragment manager, so it is
            // added only once; it starts with all sheets of the user (no trial).
            if (SheetsFragment == null)
            {
                SupportFragmentManager.BeginTransaction()
                    .Add(Resource.Id.flFragment, SheetsFragment.Create(null, true), TagSheetsFragment)
                    .Commit();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _presenter.OnResume(this);
        }

        /// <summary>
        /// Called by the presenter, also from the thread of a synchronisation; the sheet counts
        /// are read here, since the presenter leaves them unloaded (-1).
        /// </summary>
        public void OnTrialsUpdated()
        {
            RunOnUiThread(() =>
            {
                foreach (var trial in _presenter.Trials)
                {
                    _presenter.UpdateTrialStatus(trial);
                }

                _shownTrials = new List<TrialViewModel> { null };
                _shownTrials.AddRange(_presenter.Trials);

                var rows = _shownTrials.Select(GetTrialRowText).ToList();
                _trialsListView.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);

                _txtNoTrials.Text = _presenter.NoTrialsMessage;
                _txtNoTrials.Visibility = _presenter.Trials.Any() ? ViewStates.Gone : ViewStates.Visible;
            });
        }

        private string GetTrialRowText(TrialViewModel trial)
        {
            var sheetCount = trial == null ? _presenter.GetTotalSheetCount() : trial.SheetCount;
            var hasLocalChanges = trial == null ? _presenter.AnyTrialHasLocalChanges() : trial.HasLocalChanges;
            var text = $"{_presenter.GetTrialDisplayName(trial)} ({sheetCount}){(hasLocalChanges ? " *" : "")}";

            var description = _presenter.GetTrialDescription(trial);
            return string.IsNullOrEmpty(description) ? text : text + "\n" + description;
        }

        /// <summary>
        /// An expired trial is not opened; its description says so.
        /// </summary>
        private void OnTrialClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            var trial = _shownTrials[e.Position];
            if (_presenter.IsTrialExpired(trial))
            {
                Toast.MakeText(this, _presenter.GetTrialDescription(trial), ToastLength.Short).Show();
                return;
            }

            SheetsFragment.UpdateTrial(trial?.TrialId);
        }

        /// <summary>
        /// Called by SheetsFragment after a synchronisation, which may have brought new trials.
        /// </summary>
        public void RefreshTrials()
        {
            _presenter.RefreshTrials(this);
        }

        public void SetProgressEnabled(bool enabled)
        {
            RunOnUiThread(() => _progressBar.Visibility = enabled ? ViewStates.Visible : ViewStates.Gone);
        }

        /// <summary>
        /// Called from OnResume when the tips were not shown yet; the presenter then marks them
        /// shown, so they come once. A recreated activity finds a tips dialog still open in the
        /// fragment manager and does not add a second one.
        /// </summary>
        public void ShowTipsView()
        {
            if (SupportFragmentManager.FindFragmentByTag(TagTipsDialog) == null)
            {
                TipsDialogFragment.GetInstance().Show(SupportFragmentManager, TagTipsDialog);
            }
        }

        // A synchronisation started for the trials is shown by the sheets fragment, which shows
        // the ones it starts itself.
        public ISynchronisationDialog CreateSynchronisationDialog(string title, string message, Action cancelAction)
        {
            return SheetsFragment.CreateSynchronisationDialog(title, message, cancelAction);
        }

        public void ShowUnableToSynchronize(string message)
        {
            SheetsFragment.ShowUnableToSynchronize(message);
        }

        public void ShowErrorDialog(string title, string message, string buttonText, Action okButtonAction = null)
        {
            SheetsFragment.ShowErrorDialog(title, message, buttonText, okButtonAction);
        }

        public void BackToLoginScreen()
        {
            SheetsFragment.BackToLoginScreen();
        }
    }
}
