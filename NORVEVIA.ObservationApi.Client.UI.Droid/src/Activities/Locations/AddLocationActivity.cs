/*
 * An Android activity, shown in a dialog style, that lets the user type a name for a new location.
 * The actual work is handed to a presenter taken from the default observation API context.
 * OnCreate finds the views, creates the presenter, fills the labels from the presenter's texts and
 * then calls Presenter.OnCreate with the activity as its view. The presenter then calls back
 * SetLocationOwnerName, ShowErrorMessage and Close. Adding starts from the toolbar "Add" item or
 * from the keyboard's Done action. Close returns an OK result that carries a non-empty location
 * id, and a cancelled result otherwise.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Locations
{
    using AndroidX.AppCompat.Widget;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using NORVEVIA.ObservationApi.Client.Core;
    using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
    using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
    using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
    using System;
    using AndroidX.Core.View;
    using Xamarin.Essentials;
    using Android.Runtime;
    using Android.Views.InputMethods;

    [Activity(Theme = "@style/ObsApiDialog", Label = "Add location", ExcludeFromRecents = true, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class AddLocationActivity : AndroidX.AppCompat.App.AppCompatActivity, IAddLocationView
    {
        private TextView _txtLocationOwnerName;

        /// <summary>
        /// Menu item id checked in OnOptionsItemSelected; it must differ from the other ids handled
        /// there, such as the home id.
        /// </summary>
        private const int MenuItemIdAdd = 2321;

        private EditText _etxtLocationName;

        /// <summary>
        /// Intent extra key under which Close hands the new location id back to the calling
        /// activity.
        /// </summary>
        public const string ResultLocationId = "LocationId";

        /// <summary>
        /// Read by the presenter through the view interface; it reflects the current field text and
        /// only works once OnCreate has found the field.
        /// </summary>
        public string LocationDisplayName => _etxtLocationName.Text;

        private IAddLocationPresenter Presenter { get; set; }

        public static Intent CreateIntent(Context context)
        {
            return new Intent(context, typeof(AddLocationActivity));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials is initialised with this activity; its permission results are
            // forwarded in OnRequestPermissionsResult.
            Platform.Init(this, savedInstanceState);

            SetContentView(Resource.Layout.AddLocationActivityView);

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _txtLocationOwnerName = FindViewById<TextView>(Resource.Id.txtLocationOwnerName);
            _etxtLocationName = FindViewById<EditText>(Resource.Id.etxtLocationName);

            var txtOwner = FindViewById<TextView>(Resource.Id.txtLocationOwner);
            var txtName = FindViewById<TextView>(Resource.Id.txtLocationName);

            // The presenter must exist before the labels below read its texts; this throws if
            // there is no default context.
            CreatePresenter();

            txtOwner.Text = Presenter.LocationOwnerText;
            txtName.Text = Presenter.LocationNameText;

            _etxtLocationName.Hint = Presenter.LocationNameText;

            _etxtLocationName.EditorAction += EtxtLocationName_EditorAction;

            // Called after the fields are assigned, so presenter callbacks such as
            // SetLocationOwnerName can reach the views.
            Presenter.OnCreate(this);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            Title = Presenter.AddLocationTitle;
        }

        protected override void OnDestroy()
        {
            // Detaches the handler attached in OnCreate.
            _etxtLocationName.EditorAction -= EtxtLocationName_EditorAction;

            base.OnDestroy();
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateAddLocationPresenter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuItemIdAdd, 0, "Add").SetShowAsAction(ShowAsAction.Always);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdAdd:
                    Presenter.AddLocation();
                    return true;
                case Android.Resource.Id.Home:
                    // Up navigation closes with a null id, which Close turns into a cancelled
                    // result.
                    Close(null);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void EtxtLocationName_EditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            if (editorActionEventArgs.ActionId == ImeAction.Done)
            {
                var textView = sender as EditText;
                if (textView != null)
                {
                    ((InputMethodManager)this.GetSystemService(Context.InputMethodService)).HideSoftInputFromWindow(textView.WindowToken, 0);
                }
                // An empty or whitespace-only name does not trigger an add from the keyboard,
                // while the menu item calls AddLocation without this check.
                if (!string.IsNullOrWhiteSpace(LocationDisplayName))
                {
                    Presenter.AddLocation();
                }
            }
        }

        public void Close(string locationId)
        {
            // A null or empty id cancels: Close(null) sets Canceled, while Close("42") sets Ok
            // with "42" under ResultLocationId.
            if (!string.IsNullOrEmpty(locationId))
            {
                var data = new Intent();

                data.PutExtra(ResultLocationId, locationId);

                SetResult(Result.Ok, data);
            }
            else
            {
                SetResult(Result.Canceled);
            }

            Finish();
        }

        public void SetLocationOwnerName(string locationOwnerDisplayName)
        {
            // The owner row and its separator line are both hidden when the name is null or empty;
            // disposing releases only the managed wrapper, and the view stays in the layout.
            using (var ll = FindViewById<LinearLayout>(Resource.Id.llLocationOwner))
            {
                ll.Visibility = string.IsNullOrEmpty(locationOwnerDisplayName) ? ViewStates.Gone : ViewStates.Visible;
            }
            using (var ll = FindViewById<LinearLayout>(Resource.Id.llLineOwner))
            {
                ll.Visibility = string.IsNullOrEmpty(locationOwnerDisplayName) ? ViewStates.Gone : ViewStates.Visible;
            }

            // A null name is shown as empty text.
            _txtLocationOwnerName.Text = locationOwnerDisplayName ?? string.Empty;
        }

        public void ShowErrorMessage(string title, string errorMessage)
        {
            var builder = new Android.App.AlertDialog.Builder(this);

            builder.SetTitle(title);
            builder.SetMessage(errorMessage);

            // The OK button does nothing beyond dismissing the dialog.
            builder.SetPositiveButton("OK", (sender, e) => { /* NOP */ });

            builder.Show();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the result to Xamarin.Essentials so that its pending permission requests
            // can complete.
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }
    }
}
