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
using AndroidX.LocalBroadcastManager.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.LocationOwners;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard
{
    /// <summary>
    /// Hosts the wizard pages the presenter lists, one page fragment at a time, with Back and Next
    /// buttons; the last page (the summary) saves through its Save menu item. The pages write
    /// their choices back through the public setters here, which pass them to the presenter and
    /// tell the pages that listen by local broadcast.
    /// Configuration changes do not recreate the activity, so OnDestroy's loader cleanup runs only
    /// when the wizard really ends.
    /// </summary>
    [Activity(
        Label = "Add sheet",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public partial class AddSheetWizardActivity : AppCompatActivity, IAddSheetWizardView, SheetSummaryFragment.ICallback
    {
        private const string ParameterTrialId = "ParameterTrialId";
        private const string ParameterLocationId = "ParameterLocationId";
        private const string TagPageFragment = "AddSheetPageFragment";

        /// <summary>
        /// SheetsFragment reads the new sheet's id under this key.
        /// </summary>
        public const string ResultSheetId = "sheetId";

        private const string BroadcastDetailsFieldsUpdated = "addsheet.detailsfields.updated";
        private const string BroadcastSheetUpdated = "addsheet.sheet.updated";
        private const string BroadcastLocationOwnerUpdated = "addsheet.locationowner.updated";
        private const string BroadcastLocationUpdated = "addsheet.location.updated";
        private const string ExtraLocationUpdatedId = "addsheet.location.updated.extra.id";

        private Button _btnPrevious;
        private Button _btnNext;
        private List<AddSheetPage> _pages;
        private int _pageIndex;

        public IAddSheetWizardPresenter Presenter { get; private set; }

        public List<AddSheetField> DetailsFields { get; private set; }

        public List<AddSheetField> SummaryFields { get; private set; }

        #region Implementation of IAddSheetWizardView (ids)

        public string UserId => AppParams.GetUserId(this);

        public string TrialId => Intent.GetStringExtra(ParameterTrialId);

        /// <summary>
        /// The location to start with (a location group's add button); null lets the user pick one.
        /// </summary>
        public string LocationId => Intent.GetStringExtra(ParameterLocationId);

        #endregion

        #region Implementation of SheetSummaryFragment.ICallback

        public string DateLabelText => Presenter.GetDateLabelText();

        public DateTime? SheetDate => Presenter.MutableSheet?.PropertyValueGroupStartDateTime;

        public string SheetNameLabelText => Presenter.GetSheetNameLabelText();

        public string SheetDisplayName => Presenter.MutableSheet?.DisplayName;

        public string SheetDescriptionText => ObservationApiContextManager.Instance.GetDefaultContext().Translator.Translate(TranslatorConstants.SheetDescription, TranslationOutputStyle.Capitalized);

        /// <summary>
        /// The wizard does not ask for a description, so a new sheet has none.
        /// </summary>
        public string SheetDescription => null;

        public string LocationLabelText => Presenter.GetLocationLabelText();

        public string LocationName => Presenter.GetLocationDisplayString(Presenter.MutableSheet?.LocationId);

        public string LocationOwnerLabelText => Presenter.GetLocationOwnerLabelText();

        public string LocationOwnerName => Presenter.GetLocationOwnerDisplayNameText();

        public string TrialLabelText => Presenter.GetTrialLabelText();

        public string TrialDisplayString => Presenter.GetTrialDisplayString();

        #endregion

        public static Intent CreateIntent(Context context, string trialId, string locationId)
        {
            var intent = new Intent(context, typeof(AddSheetWizardActivity));
            intent.PutExtra(ParameterTrialId, trialId);
            intent.PutExtra(ParameterLocationId, locationId);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddSheetWizardActivityView);
            // A tap outside the dialog would drop the choices made so far.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _btnPrevious = FindViewById<Button>(Resource.Id.btnPrevious);
            _btnNext = FindViewById<Button>(Resource.Id.btnNext);
            _btnPrevious.Click += (sender, e) => ShowPage(_pageIndex - 1);
            _btnNext.Click += (sender, e) => ShowPage(_pageIndex + 1);

            CreatePresenter();

            // Sets the title, the pages and both field lists; the pages need the fields, so the
            // first page is shown only afterwards.
            Presenter.OnCreate(this);

            ShowPage(0);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Releases the shared location loaders, so the next wizard starts without this one's
            // selection.
            Presenter.OnDestroy();
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateAddSheetWizardPresenter();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow leaves the wizard without saving (result Canceled).
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            // Back steps through the pages first and leaves the wizard only from the first one.
            if (_pageIndex > 0)
            {
                ShowPage(_pageIndex - 1);
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Each visit builds the page anew, so it reads the choices made on the pages before it.
        /// </summary>
        private void ShowPage(int pageIndex)
        {
            _pageIndex = pageIndex;

            var transaction = SupportFragmentManager.BeginTransaction();
            transaction.Replace(Resource.Id.flFragment, CreatePageFragment(_pages[pageIndex]), TagPageFragment);
            transaction.Commit();

            _btnPrevious.Visibility = pageIndex > 0 ? ViewStates.Visible : ViewStates.Invisible;
            // The summary page ends the wizard with its Save menu item instead of Next.
            _btnNext.Visibility = pageIndex < _pages.Count - 1 ? ViewStates.Visible : ViewStates.Gone;

            // The pages bring their own menu items (search, Save).
            InvalidateOptionsMenu();
        }

        private Fragment CreatePageFragment(AddSheetPage page)
        {
            switch (page.PageType)
            {
                case AddSheetPage.Type.LocationOwner:
                    return LocationOwnersFragment.CreateInstance(UserId, TrialId);
                case AddSheetPage.Type.Location:
                    return LocationsFragment.CreateInstance(UserId, TrialId);
                case AddSheetPage.Type.LocationProperties:
                    Fragment fragment = null;
                    CreateLocationPropertiesFragment(ref fragment);
                    return fragment;
                case AddSheetPage.Type.SheetDetails:
                    return new SheetDetailsFragment();
                case AddSheetPage.Type.Summary:
                    return new SheetSummaryFragment();
                default:
                    throw new ArgumentOutOfRangeException(nameof(page), page.PageType, null);
            }
        }

        /// <summary>
        /// The location-properties page is EditLocationFragment. This is implemented in
        /// AddSheetWizardActivity.LocationProperties.cs, which builds together with that fragment;
        /// a build without it has no such page.
        /// </summary>
        partial void CreateLocationPropertiesFragment(ref Fragment fragment);

        private void SendLocalBroadcast(Intent intent)
        {
            LocalBroadcastManager.GetInstance(this).SendBroadcast(intent);
        }

        #region Called by the pages

        public void SetSheetName(string name)
        {
            Presenter.SetSheetName(name);
            SendLocalBroadcast(new Intent(BroadcastSheetUpdated));
        }

        public void SetSheetDate(DateTime date)
        {
            Presenter.SetPropertyValueGroupDate(date);
            SendLocalBroadcast(new Intent(BroadcastSheetUpdated));
        }

        /// <summary>
        /// The owner narrows the locations, so the locations page reloads its list.
        /// </summary>
        public void SetSelectedLocationOwnerId(string locationOwnerId)
        {
            Presenter.SetSelectedLocationOwnerId(locationOwnerId);
            SendLocalBroadcast(new Intent(BroadcastLocationOwnerUpdated));
            SendLocalBroadcast(new Intent(BroadcastSheetUpdated));
        }

        /// <summary>
        /// The location-properties page shows the values of the location sent along.
        /// </summary>
        public void SetSelectedLocationId(string locationId)
        {
            Presenter.SetSelectedLocationId(locationId);

            var intent = new Intent(BroadcastLocationUpdated);
            intent.PutExtra(ExtraLocationUpdatedId, locationId);
            SendLocalBroadcast(intent);
            SendLocalBroadcast(new Intent(BroadcastSheetUpdated));
        }

        public void OnSaveClicked()
        {
            // Ends in Dismiss, or in an error or confirmation message.
            Presenter.SaveButtonClicked();
        }

        #endregion

        #region Implementation of IAddSheetWizardView

        public void SetTitle(string title)
        {
            SupportActionBar.Title = title;
        }

        public void InitializeWizardPages(List<AddSheetPage> pages)
        {
            // A page without a fragment in this build (location properties, see above) is left out.
            _pages = pages
                .OrderBy(p => p.Position)
                .Where(p => p.PageType != AddSheetPage.Type.LocationProperties || CreatePageFragment(p) != null)
                .ToList();
        }

        public void SetSheetDetailsFields(List<AddSheetField> fields)
        {
            DetailsFields = fields;
            SendLocalBroadcast(new Intent(BroadcastDetailsFieldsUpdated));
        }

        public void SetSheetSummaryFields(List<AddSheetField> fields)
        {
            SummaryFields = fields;
            SendLocalBroadcast(new Intent(SheetSummaryFragment.BroadcastSummaryFieldsUpdated));
        }

        public void ShowErrorMessage(string title, string message, Action okAction)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton("OK", (sender, e) => okAction?.Invoke())
                .Show();
        }

        public void ShowOkCancelMessage(string title, string message, string okButtonText, Action okAction)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(okButtonText, (sender, e) => okAction?.Invoke())
                .SetNegativeButton("Cancel", (sender, e) => { /* NOP */ })
                .Show();
        }

        /// <summary>
        /// Ok also for a null id (an existing sheet was updated or deleted): the caller then only
        /// has nothing to open.
        /// </summary>
        public void Dismiss(string sheetId)
        {
            var data = new Intent();
            data.PutExtra(ResultSheetId, sheetId);
            SetResult(Result.Ok, data);

            Finish();
        }

        #endregion
    }
}
