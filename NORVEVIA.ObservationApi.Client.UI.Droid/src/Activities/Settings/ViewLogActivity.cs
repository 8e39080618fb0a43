/*
 * Shows the event log as one text row per entry, with a menu to show or hide DEBUG entries and to
 * clear the log. OnCreate builds the toolbar and list view, creates the presenter from the default
 * context and then hands this view to it. Both menu actions call the presenter with this view,
 * which can then refill the list through SetEntries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Settings
{
    /// <summary>
    /// Today's entries of the event log, opened from the settings. The menu shows or hides the
    /// DEBUG entries and clears the log; the presenter reloads the list after either.
    /// </summary>
    [Activity(Label = "Event log",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class ViewLogActivity : AppCompatActivity, IViewLogView
    {
        /// <summary>
        /// Menu ids must differ from each other and from Android.Resource.Id.Home, since
        /// OnOptionsItemSelected switches on them.
        /// </summary>
        private const int MenuItemIdToggleDebugEntries = 7101;
        private const int MenuItemIdClear = 7102;

        private IViewLogPresenter _presenter;
        private ListView _lvLogEntries;

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(ViewLogActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ViewLogActivityView);

            SetSupportActionBar(FindViewById<Toolbar>(Resource.Id.toolbar));
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _lvLogEntries = FindViewById<ListView>(Resource.Id.lvLogEntries);

            // After the list view lookup, because the presenter may call SetEntries, which needs
            // _lvLogEntries.
            CreatePresenter();

            _presenter.OnCreate(this);
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                // With no default context the activity fails in OnCreate instead of running
                // without a presenter.
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateViewLogPresenter();
        }

        /// <summary>
        /// The toggle's title names what it will do, so the menu is built again after each toggle.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Order values 0 and 1 put the toggle before Clear.
            menu.Add(0, MenuItemIdToggleDebugEntries, 0, _presenter.GetToggleDebugLogEntriesTitle());
            menu.Add(0, MenuItemIdClear, 1, Resource.String.clear);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case MenuItemIdToggleDebugEntries:
                    _presenter.ToggleDebugLogEntries(this);
                    InvalidateOptionsMenu();
                    return true;
                case MenuItemIdClear:
                    // No menu rebuild here: clearing does not change the toggle's title.
                    _presenter.ClearLogDatabase(this);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #region Implementation of IViewLogView

        /// <summary>
        /// The entries come newest first and are shown in that order.
        /// </summary>
        public void SetEntries(List<LogEntry> logEntries)
        {
            // ToLocalTime treats an Unspecified kind as UTC and leaves a Local one as is; a row
            // reads like "14:02:07 Info Sync done".
            var rows = logEntries.Select(e => $"{e.DateTimeCreated.ToLocalTime():HH:mm:ss} {e.Level} {e.Message}").ToList();
            // A new adapter each call replaces the whole list; an empty list leaves the view
            // empty.
            _lvLogEntries.Adapter = new ArrayAdapter<string>(this, Android.Resource.Layout.SimpleListItem1, rows);
        }

        #endregion
    }
}
