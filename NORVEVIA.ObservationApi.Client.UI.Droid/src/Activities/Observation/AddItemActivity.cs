using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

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
    public class AddItemActivity : AddItemActivityBase, IAddItemView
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

        private Trial _trial;
        private Item _item;

        private EditText _etxtDisplayName;
        private EditText _etxtBarcode;
        private EditText _etxtDescription;

        #endregion

        protected override int ContentLayoutId => Resource.Layout.AddItemActivityView;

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
            // The base shows the layout and creates the presenter.
            base.OnCreate(savedInstanceState);

            _trial = GetJsonExtra<Trial>(Intent, ParameterTrial);
            _item = GetJsonExtra<Item>(Intent, ParameterItem);

            _etxtDisplayName = FindViewById<EditText>(Resource.Id.etxtItemDisplayName);
            _etxtBarcode = FindViewById<EditText>(Resource.Id.etxtItemBarcode);
            _etxtDescription = FindViewById<EditText>(Resource.Id.etxtItemDescription);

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

        #region Save

        protected override ValidateItemResult Validate()
        {
            return Presenter.ValidateItem(this);
        }

        protected override ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveValues()
        {
            return Presenter.SaveItem(this);
        }

        #endregion
    }
}
