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
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Read-only list of the extra info of one item, opened from the overview's item menu. It
    /// returns no result, so the caller starts it with StartActivity. Rotation and screen-size
    /// changes do not recreate it, so the list is built only once.
    /// </summary>
    [Activity(Label = "Item info",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class ItemInfoActivity : AppCompatActivity, IItemExtraInfoView
    {
        private const string ParameterItemId = "ParameterItemId";

        private IItemInfoPresenter _presenter;

        private RecyclerView _rvItemExtraInfo;

        private TextView _txtNoItemInfo;

        private ItemExtraInfoValuesRecyclerAdapter _adapter;

        /// <summary>
        /// The id the caller put into the intent; the presenter looks the item up among the loaded
        /// sheet items.
        /// </summary>
        public string ItemId => Intent.GetStringExtra(ParameterItemId);

        public static Intent CreateIntent(Context context, string itemId)
        {
            var intent = new Intent(context, typeof(ItemInfoActivity));
            intent.PutExtra(ParameterItemId, itemId);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ItemInfoActivityView);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _rvItemExtraInfo = FindViewById<RecyclerView>(Resource.Id.rvItemExtraInfo);
            _txtNoItemInfo = FindViewById<TextView>(Resource.Id.txtNoItemInfo);

            CreatePresenter();

            ShowItemExtraInfo();
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            _presenter = context.CreateItemInfoPresenter();
        }

        private void ShowItemExtraInfo()
        {
            // An unknown id still gives display data: "Item not found" as the name and no values.
            ItemExtraInfoDisplayData displayData = _presenter.GetItemExtraInfoDisplayData(ItemId);

            SupportActionBar.Title = displayData.DisplayName;

            // The adapter is given the values before it is set on the list, because its ItemCount
            // throws while it has none.
            _adapter = new ItemExtraInfoValuesRecyclerAdapter();
            _adapter.SetExtraInfoValueViews(displayData.ExtraInfoValues ?? new ItemExtraInfoValue[0]);

            _rvItemExtraInfo.SetLayoutManager(new LinearLayoutManager(this));
            _rvItemExtraInfo.SetAdapter(_adapter);

            // Without values the list is replaced by the presenter's "no extra info" text.
            var hasValues = _adapter.ItemCount > 0;
            _rvItemExtraInfo.Visibility = hasValues ? ViewStates.Visible : ViewStates.Gone;
            _txtNoItemInfo.Visibility = hasValues ? ViewStates.Gone : ViewStates.Visible;
            _txtNoItemInfo.Text = _presenter.GetNoItemInfoText();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The toolbar's up arrow closes the screen; there is nothing to save.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
