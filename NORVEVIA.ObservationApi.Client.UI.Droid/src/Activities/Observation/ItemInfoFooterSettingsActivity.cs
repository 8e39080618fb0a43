/*
 * Shows a dialog-styled screen where the user picks which sheet properties appear in the item-info
 * footer and whether the footer is shown at all. OnCreate passes this view to a presenter from the
 * default ObservationApi context, which fills the screen through SetProperties and
 * SetShowFooterSwitch. Done reads the checked property ids and the switch state and hands them to
 * the presenter. The screen reports Ok only through DismissAfterSave; every other exit keeps the
 * Canceled result set at start-up.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using Microsoft.AppCenter.Analytics;
using Xamarin.Essentials;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    [Activity(Label = "Footer settings",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Keyboard,
        ExcludeFromRecents = true, Theme = "@style/ObsApiDialog")]
    public class ItemInfoFooterSettingsActivity : AppCompatActivity, IConfigureFooterView
    {
        private const int MenuItemIdDone = 4413;

        private IConfigureFooterPresenter _presenter;

        private RecyclerView _rvProperties;

        private ItemInfoFooterPropertiesSettingsRecyclerAdapter _adapter;

        private Switch _showFooterSwitch;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();
            
            base.OnCreate(savedInstanceState);

            Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.ItemInfoFooterSettingsActivity);

            CreatePresenter();

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            // Default result, so the up button, back, or any exit other than DismissAfterSave
            // reports Canceled to the caller.
            SetResult(Result.Canceled);

            _rvProperties = FindViewById<RecyclerView>(Resource.Id.rvProperties);
            _showFooterSwitch = FindViewById<Switch>(Resource.Id.switchShowHideFooter);

            // Comes after the views are looked up, because SetProperties and SetShowFooterSwitch
            // dereference _rvProperties and _showFooterSwitch.
            _presenter.OnCreate(this);

            // A touch outside the dialog doesn't close it, so the user leaves through Done, up or
            // back.
            SetFinishOnTouchOutside(false);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        private void CreatePresenter()
        {
            _presenter = ObservationApiContextManager.Instance.GetDefaultContext().CreateConfigureFooterPresenter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            var menuItem = menu.Add(0, MenuItemIdDone, 0, "Done");
            menuItem.SetShowAsAction(ShowAsAction.Always);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdDone:
                    SaveSettings();
                    return true;
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        private void SaveSettings()
        {
            // _adapter is assigned only in SetProperties, so saving relies on the property list
            // having been supplied first.
            var selectedPropertyIds = _adapter.SelectedPropertyIds;

            _presenter.SaveSettings(this, selectedPropertyIds.ToArray(), _showFooterSwitch.Checked);
        }

        public void DismissAfterSave()
        {
            // Replaces the Canceled result from OnCreate; this is the only place in this class
            // that reports Ok.
            SetResult(Result.Ok);
            Finish();
        }

        public void SetProperties(List<SheetPropertyView> properties, string[] selectedPropertyIds)
        {
            // Each call builds a fresh adapter, so earlier check states are dropped and
            // selectedPropertyIds is used instead.
            _adapter = new ItemInfoFooterPropertiesSettingsRecyclerAdapter(properties, selectedPropertyIds);
            var lm = new LinearLayoutManager(this);

            _rvProperties.SetLayoutManager(lm);
            _rvProperties.SetAdapter(_adapter);
        }

        public void SetShowFooterSwitch(bool showFooter)
        {
            _showFooterSwitch.Checked = showFooter;
        }
    }
}
