using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.LocalBroadcastManager.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// Read-only details of one sheet. The rows are the add-sheet wizard's summary list:
    /// SheetSummaryFragment reads them through SheetSummaryFragment.ICallback, and without the
    /// wizard as host it hides its title and offers no Save.
    /// </summary>
    [Activity(
        Label = "Sheet details",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class SheetDetailsActivity : AppCompatActivity, ISheetDetailsView, SheetSummaryFragment.ICallback
    {
        private const string ParameterSheetId = "ParameterSheetId";
        private const string TagSheetSummaryFragment = "SheetSummaryFragment";

        private ISheetDetailsPresenter Presenter { get; set; }

        public string SheetId => Intent.GetStringExtra(ParameterSheetId);

        public List<AddSheetField> SummaryFields { get; private set; }

        #region Implementation of SheetSummaryFragment.ICallback

        public string DateLabelText => Presenter.DateLabelText;

        public DateTime? SheetDate => Presenter.SheetDate;

        public string SheetNameLabelText => Presenter.SheetNameLabelText;

        public string SheetDisplayName => Presenter.SheetDisplayName;

        public string SheetDescriptionText => Presenter.DescriptionLabelText;

        public string SheetDescription => Presenter.SheetDescription;

        public string LocationLabelText => Presenter.LocationLabelText;

        public string LocationName => Presenter.LocationName;

        public string LocationOwnerLabelText => Presenter.LocationOwnerLabelText;

        public string LocationOwnerName => Presenter.LocationOwnerName;

        public string TrialLabelText => Presenter.TrialLabelText;

        public string TrialDisplayString => Presenter.TrialDisplayString;

        #endregion

        public static Intent CreateIntent(Context context, string sheetId)
        {
            var intent = new Intent(context, typeof(SheetDetailsActivity));
            intent.PutExtra(ParameterSheetId, sheetId);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.SheetDetailsActivityView);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            CreatePresenter();

            // Loads the sheet and calls SetFields; an unknown sheet id throws here. It runs before
            // the fragment is added, so the fragment finds the fields on its first resume.
            Presenter.OnCreate(this);

            SupportActionBar.Title = Presenter.Title;

            // A recreated activity finds its fragment again in the fragment manager.
            if (SupportFragmentManager.FindFragmentByTag(TagSheetSummaryFragment) == null)
            {
                var transaction = SupportFragmentManager.BeginTransaction();
                transaction.Replace(Resource.Id.flFragment, new SheetSummaryFragment(), TagSheetSummaryFragment);
                transaction.Commit();
            }
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateSheetDetailsPresenter();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow closes the screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        #region Implementation of ISheetDetailsView

        public void SetFields(List<AddSheetField> fields)
        {
            // The presenter passes the fields as it builds them (the owner field last); they are
            // shown in position order, as the wizard's summary shows them.
            SummaryFields = fields.OrderBy(f => f.Position).ToList();

            // A fragment that is already showing rebuilds its rows from SummaryFields on this
            // broadcast.
            LocalBroadcastManager.GetInstance(this).SendBroadcast(new Intent(SheetSummaryFragment.BroadcastSummaryFieldsUpdated));
        }

        #endregion
    }
}
