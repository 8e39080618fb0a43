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
    /// Adds a subitem under a parent item, or edits one. A subitem's name is the parent's prefix
    /// (the parent name and a dot) followed by the typed part; only the typed part can be changed.
    /// Returns the same result extras as AddItemActivity, which the callers read for both screens.
    /// The listed configuration changes do not recreate the activity, so the typed values stay.
    /// </summary>
    [Activity(
        Label = "Add subitem",
        Theme = "@style/ObsApiDialog",
        ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class AddSubitemActivity : AddItemActivityBase, IAddSubitemView
    {
        #region Private variables

        /// <summary>
        /// Both items travel as JSON, because the presenter offers no look-up by id and needs the
        /// items themselves to split off the prefix.
        /// </summary>
        private const string ParameterParentItem = "ParameterParentItem";
        private const string ParameterItem = "ParameterItem";

        private Item _parentItem;
        private Item _item;
        private string _displayNamePrefix;

        private EditText _etxtDisplayName;
        private EditText _etxtBarcode;
        private EditText _etxtDescription;

        #endregion

        protected override int ContentLayoutId => Resource.Layout.AddSubitemActivityView;

        #region Static methods

        /// <summary>
        /// The item is null or has no id when adding; ObservationPresenterBase then passes an item
        /// holding only the suggested name ("004"), or null once 999 is reached. An item with an id
        /// is edited.
        /// </summary>
        public static Intent CreateIntent(Context context, Item parentItem, Item item)
        {
            var intent = new Intent(context, typeof(AddSubitemActivity));
            intent.PutExtra(ParameterParentItem, JsonConverter.Serialize(parentItem));
            intent.PutExtra(ParameterItem, JsonConverter.Serialize(item));
            return intent;
        }

        #endregion

        #region Implementation of IAddSubitemView

        public string ParentItemId => _parentItem?.ItemId;

        /// <summary>
        /// Null when adding (also for a suggested name); the presenter adds for a null or empty id.
        /// </summary>
        public string ItemId => _item?.ItemId;

        /// <summary>
        /// The typed part only, raw text; the presenter rejects it when empty.
        /// </summary>
        public string DisplayName => _etxtDisplayName.Text;

        /// <summary>
        /// The name that is checked and saved: the parent's prefix and the typed part.
        /// </summary>
        public string CalculatedDisplayName => _displayNamePrefix + DisplayName;

        public string Barcode => NullIfEmpty(_etxtBarcode.Text);

        public string SubitemDescription => NullIfEmpty(_etxtDescription.Text);

        #endregion

        #region Lifecycle

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // The base shows the layout and creates the presenter.
            base.OnCreate(savedInstanceState);

            _parentItem = GetJsonExtra<Item>(Intent, ParameterParentItem);
            _item = GetJsonExtra<Item>(Intent, ParameterItem);

            _etxtDisplayName = FindViewById<EditText>(Resource.Id.etxtSubitemDisplayName);
            _etxtBarcode = FindViewById<EditText>(Resource.Id.etxtSubitemBarcode);
            _etxtDescription = FindViewById<EditText>(Resource.Id.etxtSubitemDescription);

            var translator = ObservationApiContextManager.Instance.GetDefaultContext().Translator;

            _displayNamePrefix = Presenter.GetSubitemDisplayNamePrefix(_parentItem.DisplayName);
            FindViewById<TextView>(Resource.Id.txtSubitemPrefix).Text = _displayNamePrefix;

            // The labels use the words of the presenter's validation messages ("Subitem id is
            // required", "Label id already exists").
            var displayNameLabel = $"{translator.Translate(TranslatorConstants.Subitem, TranslationOutputStyle.Capitalized)} id";
            FindViewById<TextView>(Resource.Id.txtSubitemDisplayName).Text = displayNameLabel;
            FindViewById<TextView>(Resource.Id.txtSubitemBarcode).Text = "Label id";
            FindViewById<TextView>(Resource.Id.txtSubitemDescription).Text = "Description";
            _etxtDisplayName.Hint = displayNameLabel;
            _etxtBarcode.Hint = "Label id";
            _etxtDescription.Hint = "Description";

            // The field holds the name without the parent's prefix: "Plot 1.004" shows "004", and
            // a suggested name, which has no prefix, shows as it is.
            _etxtDisplayName.Text = _item == null ? string.Empty : Presenter.GetSubitemDisplayName(_parentItem, _item);
            _etxtBarcode.Text = _item?.Barcode ?? string.Empty;
            _etxtDescription.Text = _item?.Description ?? string.Empty;

            // The same titles the observation menu shows for these actions.
            var isEdit = !string.IsNullOrEmpty(ItemId);
            Title = (isEdit ? "Edit " : "Add ") + translator.Translate(TranslatorConstants.Subitem);
            SupportActionBar.Title = Title;

            Presenter.OnCreate(this);
        }

        #endregion

        #region Save

        protected override ValidateItemResult Validate()
        {
            return Presenter.ValidateSubitem(this);
        }

        protected override ObservationSheetItemsLoader.ListViewSheetItemActionResult SaveValues()
        {
            return Presenter.SaveSubitem(this);
        }

        #endregion
    }
}
