using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// What AddItemActivity and AddSubitemActivity share: both are views of the one add item
    /// presenter, shown as a dialog with a Save menu item that validates, saves and returns the
    /// same result extras to the observation screens.
    /// </summary>
    public abstract class AddItemActivityBase : AppCompatActivity
    {
        /// <summary>
        /// This id must not clash with other menu item ids, including Home.
        /// </summary>
        private const int MenuItemIdSave = 2335;

        protected IAddItemPresenter Presenter { get; private set; }

        protected abstract int ContentLayoutId { get; }

        /// <summary>
        /// Reads an object CreateIntent put as JSON; a null object was written as "null" and comes
        /// back as null, as does a missing extra.
        /// </summary>
        protected static T GetJsonExtra<T>(Intent intent, string name) where T : class
        {
            var json = intent.GetStringExtra(name);
            return json == null ? null : JsonConverter.Deserialize<T>(json);
        }

        /// <summary>
        /// An empty field is saved as null: the barcode uniqueness check counts only null as "no
        /// barcode", so an empty string would clash with the next item left without one.
        /// </summary>
        protected static string NullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// Throws when no default context exists, so the activity fails to start.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(ContentLayoutId);
            // A tap outside the dialog would drop what was typed.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateAddItemPresenter();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, MenuItemIdSave, 0, "Save").SetShowAsAction(ShowAsAction.Always);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdSave:
                    Save();
                    return true;
                case Android.Resource.Id.Home:
                    // Canceled: the callers act on Ok results only.
                    SetResult(Result.Canceled);
                    Finish();
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        protected abstract ValidateItemResult Validate();

        protected abstract ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveValues();

        /// <summary>
        /// An invalid (sub)item keeps the screen open with all of the presenter's reasons in one
        /// message; a valid one is saved and returned to the caller as Ok.
        /// </summary>
        private void Save()
        {
            var validateResult = Validate();
            if (!validateResult.IsValid)
            {
                ShowErrorMessage(Title, validateResult.ValidationMessage);
                return;
            }

            var result = SaveValues();

            SetResult(Result.Ok, CreateResultData(result));
            Finish();
        }

        /// <summary>
        /// The result extras both add screens return for a saved (sub)item. The count is left out
        /// when the loader gives none.
        /// </summary>
        private static Intent CreateResultData(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
        {
            var data = new Intent();
            data.PutExtra(AddItemActivity.ResultItemId, result.ItemId);
            data.PutExtra(AddItemActivity.ResultItemIndex, result.Index);
            if (result.UpdatedItemCount.HasValue)
            {
                data.PutExtra(AddItemActivity.ResultItemCount, result.UpdatedItemCount.Value);
            }
            data.PutExtra(AddItemActivity.ResultType, (int)result.ActionResultType);
            return data;
        }

        private void ShowErrorMessage(string title, string errorMessage)
        {
            new Android.App.AlertDialog.Builder(this)
                .SetTitle(title)
                .SetMessage(errorMessage)
                // The button only dismisses the dialog.
                .SetPositiveButton("OK", (sender, e) => { /* NOP */ })
                .Show();
        }
    }
}
