/*
 * Controls one value cell of the overview grid: its text, its background, its photo marker and the
 * thicker line for an item's last property. SetObservationOverviewValue records the cell's item
 * id, property id and edit flag for later click handling, then styles the cell. Passing null
 * resets it to an empty, non-editable cell. The holder derives from Java.Lang.Object so that it
 * can be stored in a view's Tag.
 */
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Java.Lang;
using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    public class ObservationOverviewPropertyValueViewHolder : Object
    {
        #region Fields
        private readonly TextView _propertyValueTextView;
        private readonly ImageView _photoIndicator;
        private string _itemId;
        private string _propertyId;
        private bool _allowEdit;
        private readonly LinearLayout _lastItemPropertyLine;
        private readonly RelativeLayout _parentLayout;
        #endregion

        #region Properties
        /// <summary>
        /// The row holder sets this on each bind, and it is passed on when the cell is clicked.
        /// </summary>
        public int RowPosition { get; set; }

        public string ItemId => _itemId;

        public string PropertyId => _propertyId;

        public bool AllowEdit => _allowEdit;
        #endregion

        #region Constructor
        public ObservationOverviewPropertyValueViewHolder(TextView propertyValueTextView, ImageView photoIndicator,
            LinearLayout lastItemPropertyLine, RelativeLayout parentLayout)
        {
            _propertyValueTextView = propertyValueTextView;
            _photoIndicator = photoIndicator;
            _lastItemPropertyLine = lastItemPropertyLine;
            _parentLayout = parentLayout;
        }
        #endregion

        #region Public methods
        public void SetObservationOverviewValue(ObservationOverviewValue value)
        {
            _itemId = value?.ItemId;
            _propertyId = value?.PropertyId;
            _allowEdit = value?.AllowEdit == true;
            var readOnlyProperty = value?.IsReadOnlyProperty == true;
            // Editable cells get the selector background; all others get the diagonal-line
            // background.
            if (_allowEdit)
                _parentLayout.SetBackgroundResource(Resource.Drawable.button_selector);
            else
                _parentLayout.SetBackgroundResource(Resource.Drawable.diagonal_line);

            if (readOnlyProperty)
                _propertyValueTextView.SetTypeface(null, TypefaceStyle.Italic);
            else
                _propertyValueTextView.SetTypeface(null, TypefaceStyle.Normal);

            SetValueTextAndIndicator(value);
        }
        #endregion

        public void SetTextColor(Color color)
        {
            _propertyValueTextView.SetTextColor(color);
        }

        #region private helper methods
        private void SetValueTextAndIndicator(ObservationOverviewValue value)
        {
            // Only editable cells show their value; the others show an empty string.
            _propertyValueTextView.Text = value?.AllowEdit == true ? value.PropertyValueDisplayName : "";

	        // For example, item A1 and property P2 give the description "A1,P2"; a null value
	        // gives an empty one.
	        _propertyValueTextView.ContentDescription = value == null ? "" : value.ItemId + "," + value.PropertyId;

            // Invisible keeps the marker's space in the layout. The marker shows only when the
            // value has a photo and is editable.
            _photoIndicator.Visibility = value?.HasPhoto == true && value.AllowEdit ? ViewStates.Visible : ViewStates.Invisible;
            _lastItemPropertyLine.Visibility = value?.IsLastItemProperty == true ? ViewStates.Visible : ViewStates.Gone;
        }
        #endregion
    }
}
