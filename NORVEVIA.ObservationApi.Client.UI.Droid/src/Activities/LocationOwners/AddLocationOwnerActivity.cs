/*
 * Hosts a dialog-styled Android screen where the user types a name for a new location owner and
 * submits it. On creation it fetches a presenter from the default observation API context, fills
 * the label and hint from it, and hands itself to the presenter as its view. Submission comes from
 * either the action-bar Add item or the keyboard's Done key. The outcome goes back to the calling
 * activity through Close, which sets an Ok result carrying an id or a Canceled result, then
 * finishes.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.Core;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using Xamarin.Essentials;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.LocationOwners
{
    /// <summary>
    /// Because these configuration changes are listed, Android does not recreate the activity on
    /// rotation or keyboard changes, so OnCreate does not rerun and no second presenter is made.
    /// </summary>
    [Activity(Label = "Add location owner", Theme = "@style/ObsApiDialog", ExcludeFromRecents = true, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class AddLocationOwnerActivity : AppCompatActivity, IAddLocationOwnerView
    {
        #region Public variables

        /// <summary>
        /// Extra key under which Close stores the new id in the result intent; a caller reading the
        /// result must use this same key.
        /// </summary>
        public const string ResultLocationOwnerId = "LocationOwnerId";

        #endregion
        #region Private variables

        /// <summary>
        /// Arbitrary id that only has to differ from the other ids matched in
        /// OnOptionsItemSelected, such as Home.
        /// </summary>
        private const int MenuItemIdAdd = 2324;

        private EditText _etxtLocationOwnerName;

        #endregion
        #region Properties

        /// <summary>
        /// Reads the edit text live, so it is only usable after OnCreate has assigned the field.
        /// </summary>
        public string LocationOwnerDisplayName
        {
            get
            {
                return _etxtLocationOwnerName.Text;
            }
        }

        private IAddLocationOwnerPresenter Presenter { get; set; }

        #endregion

        #region Static methods

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(AddLocationOwnerActivity));
        }

        #endregion
        #region Public methods

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            // Xamarin.Essentials needs the current activity; this pairs with the forwarding in
            // OnRequestPermissionsResult.
            Platform.Init(this, savedInstanceState);

            this.SetContentView(Resource.Layout.AddLocationOwnerActivityView);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            SetSupportActionBar(toolbar);

            _etxtLocationOwnerName = FindViewById<EditText>(Resource.Id.etxtLocationOwnerName);
            var txtLocationOwnerName = FindViewById<TextView>(Resource.Id.txtLocationOwnerName);

            // Must run before the next lines, which read label texts from the presenter; it throws
            // if there is no default context.
            CreatePresenter();

            txtLocationOwnerName.Text = Presenter.LocationOwernerNameText;
            _etxtLocationOwnerName.Hint = Presenter.LocationOwernerNameText;

            _etxtLocationOwnerName.EditorAction += EtxtLocationOwnerName_EditorAction;

            // From here on, the presenter can call back into this activity through
            // IAddLocationOwnerView, for example ShowErrorMessage or Close.
            Presenter.OnCreate(this);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            Title = Presenter.AddLocationOwnerTitle;
        }

        protected override void OnDestroy()
        {
            // Detaches the handler attached in OnCreate so the edit text no longer refers to this
            // activity.
            _etxtLocationOwnerName.EditorAction -= EtxtLocationOwnerName_EditorAction;
            base.OnDestroy();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // ShowAsActionAlways keeps Add visible in the toolbar instead of the overflow menu.
            MenuItemCompat.SetShowAsAction(menu.Add(0, MenuItemIdAdd, 0, "Add"), MenuItemCompat.ShowAsActionAlways);

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var itemId = item.ItemId;
            switch (itemId)
            {
                case MenuItemIdAdd:
                    Presenter.AddLocationOwner();
                    return true;

                case Android.Resource.Id.Home:
                    // Passing null makes Close report Canceled.
                    Close(null);
                    return true;

            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region Event handlers

        private void EtxtLocationOwnerName_EditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            // Only the Done key triggers a submit; other IME actions fall through and are ignored.
            if (editorActionEventArgs.ActionId == Android.Views.InputMethods.ImeAction.Done)
            {
                var control = sender as EditText;
                if (control != null)
                {
                    var imm = (Android.Views.InputMethods.InputMethodManager)GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(control.WindowToken, 0);
                }
                // Just try to add the location owner
                if (!string.IsNullOrWhiteSpace(LocationOwnerDisplayName))
                {
                    Presenter.AddLocationOwner();
                }
            }
        }

        #endregion
        #region Private methods

        /// <summary>
        /// A non-empty id such as "42" gives Ok with that id under ResultLocationOwnerId; null or
        /// "" gives Canceled; the activity finishes in both cases.
        /// </summary>
        public void Close(string locationOwnerId)
        {
            // Need a location owner object to set as the result
            if (!string.IsNullOrEmpty(locationOwnerId))
            {
                var returnIntent = new Intent();

                returnIntent.PutExtra(ResultLocationOwnerId, locationOwnerId);


                SetResult(Result.Ok, returnIntent);
            }
            else // Must have been canceled
            {
                SetResult(Result.Canceled);
            }
           
            Finish();
        }

        private void CreatePresenter()
        {
           var context = ObservationApiContextManager.Instance.GetDefaultContext();

            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateAddLocationOwnerPresenter();
        }

        #endregion
        #region IAddLocationOwnerView implementation

        public void ShowErrorMessage(string title, string errorMessage)
        {
            var builder = new Android.App.AlertDialog.Builder(this);
            builder.SetTitle(title);
            builder.SetMessage(errorMessage);
            // The empty handler means OK only dismisses the dialog.
            builder.SetPositiveButton("OK", (sender, e) => { });
            builder.Show();
        }

        #endregion

        #region Overridden methods

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the permission results so Xamarin.Essentials can complete any permission
            // requests it started.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        #endregion
    }
}
