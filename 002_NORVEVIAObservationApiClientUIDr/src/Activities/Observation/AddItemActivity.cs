using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Adds an item to the trial of the open sheet, or edits one when started with an item. The
    /// observation screens start it for a result and hand the result extras to their presenter
    /// (OnAfterItemAdded / OnAfterItemUpdated); AddSubitemActivity returns the same extras.
    /// The listed configuration changes do not recreate the activity, so the typed values stay.
    /// </summary>
    [Activity(
        Label = "Add item",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class AddItemActivity : AppCompatActivity, IAddItemView
    {
        #region Public variables

        /// <summary>
        /// Result extra names. ObservationActivity reads them as the literals "ResultItemId",
        /// "ResultItemIndex", "ResultItemCount" and "ResultType", so the values must not change.
        /// </summary>
        public const string ResultItemId = "ResultItemId";
        public const string ResultItemIndex = "ResultItemIndex";

        /// <summary>
        /// Only present when the loader reports a new item count; the callers read a missing count
        /// as -1, meaning unchanged.
        /// </summary>
        public const string ResultItemCount = "ResultItemCount";

        /// <summary>
        /// The int value of ObservationSheetItemsLoader.ListViewSheetItemActionResult.ResultType
        /// (New = 1, Updated = 2).
        /// </summary>
        public const string ResultType = "ResultType";

        #endregion
        #region Private variables

        /// <summary>
        /// Trial and item travel as JSON, because the presenter offers no look-up by id and the
        /// item's current values fill the fields when editing.
        /// </summary>
        private const string ParameterTrial = "ParameterTrial";
        private const string ParameterItem = "ParameterItem";

        /// <summary>
        /// This id must not clash with other menu item ids, including Home.
        /// </summary>
        private const int MenuItemIdSave = 2335;

        private Trial _trial;
        private Item _item;

        private EditText _etxtDisplayName;
        private EditText _etxtBarcode;
        private EditText _etxtDescription;

        #endregion
        #region Properties

        private IAddItemPresenter Presenter { get; set; }

        #endregion

        #region Static methods

        /// <summary>
        /// A null item opens the screen to add a new item; any other item is edited.
        /// </summary>
        public static Intent CreateIntent(Context context, Trial trial, Item item)
        {
            var intent = new Intent(context, typeof(AddItemActivity));
            intent.PutExtra(ParameterTrial, JsonConverter.Serialize(trial));
            intent.PutExtra(ParameterItem, JsonConverter.Serialize(item));
            return intent;
        }

        /// <summary>
        /// The result extras both add screens return for a saved (sub)item. The count is left out
        /// when the loader gives none.
        /// </summary>
        internal static Intent CreateResultData(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
        {
            var data = new Intent();
            data.PutExtra(ResultItemId, result.ItemId);
            data.PutExtra(ResultItemIndex, result.Index);
            if (result.UpdatedItemCount.HasValue)
            {
                data.PutExtra(ResultItemCount, result.UpdatedItemCount.Value);
            }
            data.PutExtra(ResultType, (int)result.ActionResultType);
            return data;
        }

        /// <summary>
        /// Reads an object CreateIntent put as JSON; a null object was written as "null" and comes
        /// back as null, as does a missing extra.
        /// </summary>
        internal static T GetJsonExtra<T>(Intent intent, string name) where T : class
        {
            var json = intent.GetStringExtra(name);
            return json == null ? null : JsonConverter.Deserialize<T>(json);
        }

        /// <summary>
        /// An empty field is saved as null: the barcode uniqueness check counts only null as "no
        /// barcode", so an empty string would clash with the next item left without one.
        /// </summary>
        internal static string NullIfEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        #endregion

        #region Implementation of IAddItemView

        public string TrialId => _trial?.TrialId;

        /// <summary>
        /// Null when adding; the presenter saves a new item for a null or empty id.
        /// </summary>
        public string ItemId => _item?.ItemId;

        /// <summary>
        /// Raw text, not trimmed; the presenter rejects an empty name.
        /// </summary>
        public string DisplayName => _etxtDisplayName.Text;

        public string Barcode => NullIfEmpty(_etxtBarcode.Text);

        public string ItemDescription => NullIfEmpty(_etxtDescription.Text);

        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            this.DialogToFullScreenOnPhone();

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.AddItemActivityView);
            // A tap outside the dialog would drop what was typed.
            SetFinishOnTouchOutside(false);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _trial = GetJsonExtra<Trial>(Intent, ParameterTrial);
            _item = GetJsonExtra<Item>(Intent, ParameterItem);

            _etxtDisplayName = FindViewById<EditText>(Resource.Id.etxtItemDisplayName);
            _etxtBarcode = FindViewById<EditText>(Resource.Id.etxtItemBarcode);
            _etxtDescription = FindViewById<EditText>(Resource.Id.etxtItemDescription);

            // Throws when no default context exists, so the activity fails to start.
            CreatePresenter();

            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;

            // The labels use the words of the presenter's validation messages ("Item id is
            // required", "Label id already exists").
            var displayNameLabel = $"{translator.Translate(TranslatorConstants.Item, TranslationOutputStyle.Capitalized)} id";
            FindViewById<TextView>(Resource.Id.txtItemDisplayName).Text = displayNameLabel;
            FindViewById<TextView>(Resource.Id.txtItemBarcode).Text = "Label id";
            FindViewById<TextView>(Resource.Id.txtItemDescription).Text = "Description";
            _etxtDisplayName.Hint = displayNameLabel;
            _etxtBarcode.Hint = "Label id";
            _etxtDescription.Hint = "Description";

            // Editing starts from the item's current values; adding starts empty.
            _etxtDisplayName.Text = Presenter.GetItemDisplayName(_item);
            _etxtBarcode.Text = _item?.Barcode ?? string.Empty;
            _etxtDescription.Text = _item?.Description ?? string.Empty;

            // The same titles the observation menu shows for these actions.
            var isEdit = !string.IsNullOrEmpty(ItemId);
            Title = (isEdit ? "Edit " : "Add ") + translator.Translate(TranslatorConstants.Item);
            SupportActionBar.Title = Title;

            Presenter.OnCreate(this);
        }

        #endregion

        #region Menu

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

        #endregion

        #region Private methods

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            if (context == null)
            {
                throw new ApplicationException("Unable to create presenter. No context with default context id");
            }

            Presenter = context.CreateAddItemPresenter();
        }

        /// <summary>
        /// An invalid item keeps the screen open with all of the presenter's reasons in one
        /// message; a valid one is saved and returned to the caller as Ok.
        /// </summary>
        private void Save()
        {
            var validateResult = Presenter.ValidateItem(this);
            if (!validateResult.IsValid)
            {
                ShowErrorMessage(Title, validateResult.ValidationMessage);
                return;
            }

            var result = Presenter.SaveItem(this);

            SetResult(Result.Ok, CreateResultData(result));
            Finish();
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

        #endregion
    }
}
