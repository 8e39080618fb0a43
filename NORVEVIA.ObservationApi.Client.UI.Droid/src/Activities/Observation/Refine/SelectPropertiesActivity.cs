using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Refine
{
    /// <summary>
    /// Lets the user switch properties on or off for the lists. The switches write straight into
    /// the shared property objects of the sheet item loader; the caller has taken a snapshot with
    /// PrepareOpenRefineDialog before starting this screen, so Cancel can restore it. Done returns
    /// Ok, after which the caller refreshes its lists; Up and back cancel and return Canceled.
    /// The listed configuration changes do not recreate the activity.
    /// </summary>
    [Activity(Label = "Properties",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = (ConfigChanges.Keyboard |
           ConfigChanges.KeyboardHidden |
           ConfigChanges.ScreenSize |
           ConfigChanges.Orientation),
        ExcludeFromRecents = true)]
    public class SelectPropertiesActivity : AppCompatActivity, IRefineSelectPropertiesView
    {
        private const string ParameterIsOverview = "ParameterIsOverview";

        private const int MenuItemIdDone = 8892;
        private const int MenuItemIdSelectAll = 8893;
        private const int MenuItemIdDeselectAll = 8894;

        private ISelectPropertiesPresenter _presenter;

        private TextView _txtItemPropertiesTitle;
        private RecyclerView _rvItemProperties;
        private LinearLayout _llSubitemProperties;
        private TextView _txtSubitemPropertiesTitle;
        private RecyclerView _rvSubitemProperties;

        /// <summary>
        /// The list the presenter fills through SetRefinableProperties: the overview properties in
        /// overview mode, else the item properties.
        /// </summary>
        private RefinablePropertiesRecyclerAdapter _propertiesAdapter;

        /// <summary>
        /// Only set outside overview mode while the current list holds subitems.
        /// </summary>
        private RefinablePropertiesRecyclerAdapter _subitemPropertiesAdapter;

        /// <summary>
        /// True when opened from the overview grid, which lists item and subitem properties
        /// together; false when opened from the items list, which keeps them apart.
        /// </summary>
        private bool IsOverview => Intent.GetBooleanExtra(ParameterIsOverview, false);

        private PropertiesViewMode Mode => IsOverview ? PropertiesViewMode.Overview : PropertiesViewMode.Items;

        public static Intent CreateIntent(Context context, bool isOverview)
        {
            var intent = new Intent(context, typeof(SelectPropertiesActivity));
            intent.PutExtra(ParameterIsOverview, isOverview);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SelectPropertiesActivityView);
            // A touch outside would close the screen without Cancel and leave unconfirmed changes
            // in the loader, so only Done, Up and back end it.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _txtItemPropertiesTitle = FindViewById<TextView>(Resource.Id.txtItemPropertiesTitle);
            _rvItemProperties = FindViewById<RecyclerView>(Resource.Id.rvItemProperties);
            _llSubitemProperties = FindViewById<LinearLayout>(Resource.Id.llSubitemProperties);
            _txtSubitemPropertiesTitle = FindViewById<TextView>(Resource.Id.txtSubitemPropertiesTitle);
            _rvSubitemProperties = FindViewById<RecyclerView>(Resource.Id.rvSubitemProperties);

            _rvItemProperties.SetLayoutManager(new LinearLayoutManager(this));
            _rvSubitemProperties.SetLayoutManager(new LinearLayoutManager(this));

            CreatePresenter();

            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;
            SupportActionBar.Title = translator.Translate(TranslatorConstants.Properties, TranslationOutputStyle.Capitalized);

            // The overview list has no heading: it holds item and subitem properties in one list,
            // divided by the last-item line of the rows.
            _txtItemPropertiesTitle.Visibility = IsOverview ? ViewStates.Gone : ViewStates.Visible;
            _txtItemPropertiesTitle.Text = translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Capitalized);
            _txtSubitemPropertiesTitle.Text = translator.Translate(TranslatorConstants.Subitems, TranslationOutputStyle.Capitalized);
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateSelectPropertiesPresenter();
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Calls SetRefinableProperties with the properties of this screen's mode.
            _presenter.OnResumeObservationOverviewSelectPropertiesView(this, Mode);

            // Subitem properties are offered only outside the overview and only while the list
            // holds subitems; otherwise their current selection is kept as it is.
            if (!IsOverview && _presenter.IsRefineSubitemPropertiesEnabled)
            {
                if (_subitemPropertiesAdapter == null)
                {
                    _subitemPropertiesAdapter = new RefinablePropertiesRecyclerAdapter(_presenter.RefinableSubitemProperties, PropertiesViewMode.Subitems);
                    _rvSubitemProperties.SetAdapter(_subitemPropertiesAdapter);
                }
                else
                {
                    _subitemPropertiesAdapter.SetProperties(_presenter.RefinableSubitemProperties);
                }

                _llSubitemProperties.Visibility = ViewStates.Visible;
            }
            else
            {
                _llSubitemProperties.Visibility = ViewStates.Gone;
            }
        }

        public void SetRefinableProperties(SheetPropertyView[] refinableProperties)
        {
            // The adapter's mode is fixed when it is built; it is the same for the whole lifetime
            // of this screen, so a later call only swaps the properties.
            if (_propertiesAdapter == null)
            {
                _propertiesAdapter = new RefinablePropertiesRecyclerAdapter(refinableProperties ?? new SheetPropertyView[0], Mode);
                _rvItemProperties.SetAdapter(_propertiesAdapter);
            }
            else
            {
                _propertiesAdapter.SetProperties(refinableProperties ?? new SheetPropertyView[0]);
            }
        }

        public void ShowMessageToUser(string title, string message, string buttonText)
        {
            // The dialog only informs; the screen stays open so the user can correct the choice.
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetCancelable(false)
                .SetPositiveButton(buttonText, (sender, args) => { })
                .Create().Show();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuItemIdDone, 0, "Done").SetShowAsAction(ShowAsAction.Always);
            menu.Add(0, MenuItemIdSelectAll, 1, "Select all").SetShowAsAction(ShowAsAction.Never);
            menu.Add(0, MenuItemIdDeselectAll, 2, "Deselect all").SetShowAsAction(ShowAsAction.Never);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Done closes with Ok only when the presenter accepts the choice; otherwise it
                // has shown why and the screen stays open.
                case MenuItemIdDone:
                    if (_presenter.ValidateSelectedProperties(this))
                    {
                        SetResult(Result.Ok);
                        Finish();
                    }
                    return true;
                // Select and deselect all act on every list shown.
                case MenuItemIdSelectAll:
                    _propertiesAdapter?.SelectAllProperties();
                    if (_llSubitemProperties.Visibility == ViewStates.Visible)
                    {
                        _subitemPropertiesAdapter?.SelectAllProperties();
                    }
                    return true;
                case MenuItemIdDeselectAll:
                    _propertiesAdapter?.DeselectAllProperties();
                    if (_llSubitemProperties.Visibility == ViewStates.Visible)
                    {
                        _subitemPropertiesAdapter?.DeselectAllProperties();
                    }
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
        /// Restores the properties to the snapshot taken before this screen opened and returns
        /// Canceled, so the caller does not refresh its lists.
        /// </summary>
        private void Cancel()
        {
            _presenter.Cancel();
            SetResult(Result.Canceled);
            Finish();
        }
    }
}
