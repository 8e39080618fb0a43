using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// A sheet property with its value cached as a string. HasPhoto starts false until set.
    /// </summary>
    public class ListViewPropertyItem
    {
        private readonly SheetPropertyView _property;
        private string _propertyValueString;
        private bool _hasPhoto;

        public ListViewPropertyItem(SheetPropertyView property, string value)
        {
            _property = property;
            _propertyValueString = value;
            _hasPhoto = false;
        }

        public SheetPropertyView Property
        {
            get { return _property; }
        }
        /// <summary>
        /// If the item had a photo it can be marked here
        /// </summary>
        public bool HasPhoto
        {
            get { return _hasPhoto; }
            set { _hasPhoto = value; }
        }
        /// <summary>
        /// Cached value of property presented as string
        /// </summary>
        public string PropertyValueString
        {
            get { return _propertyValueString; }
            set { _propertyValueString = value; }
        }
    }

    /// <summary>
    /// Joins a sheet, one of its sheet-items and the related item. The constructor rejects nulls
    /// and any pair whose ids do not match.
    /// </summary>
    public class ListViewSheetItem
    {
        private readonly v_SheetItem _sheetItem;

        public ListViewSheetItem(Sheet sheet,
                                 v_SheetItem sheetItem,
                                 Item item)
        {
            if (sheet == null) throw new ArgumentNullException("sheet");
            if (sheetItem == null) throw new ArgumentNullException("sheetItem");
            if (item == null) throw new ArgumentNullException("item");

            // SheetId must match so that Sheet and SheetItem always describe the same sheet.
            if (sheet.SheetId != sheetItem.SheetId) {
                throw new ArgumentException("sheet id does not match", "sheetItem");
            }

            // ItemId must match so that Item is always the item the sheet-item refers to.
            if (item.ItemId != sheetItem.ItemId) {
                throw new ArgumentException("item id does not match", "item");
            }

            Sheet = sheet;
            _sheetItem = sheetItem;
            Item = item;
        }

        /// <summary>
        /// The sheet the sheet-item belongs to
        /// </summary>
        public Sheet Sheet { get; private set; }

        /// <summary>
        /// The sheet-item
        /// </summary>
        public v_SheetItem SheetItem {
            get { return _sheetItem; }
        }

        /// <summary>
        /// The item related to sheet-item
        /// </summary>
        public Item Item { get; private set; }

        /// <summary>
        /// If/how the item should be sorted in the list
        /// </summary>
        /// <example>
        /// ValueType == String -> Sort alphabetically
        ///          == Number (or any number type) -> Sort Numerical
        ///          == Null -> WontMatter
        /// </example>
        public SortValue SortValue { get; set; }

        /// <summary>
        /// Identity is SheetId plus ItemId only. Two wrappers of the same sheet-item are equal even
        /// if they hold different Sheet or Item objects.
        /// </summary>
        protected bool Equals(ListViewSheetItem other)
        {
            return Equals(_sheetItem.SheetId, other._sheetItem.SheetId) && Equals(_sheetItem.ItemId, other._sheetItem.ItemId);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type must match, so an instance of a derived class never equals a base
            // instance.
            return obj.GetType() == GetType() && Equals((ListViewSheetItem) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same two ids that Equals compares, so equal items always land in the
                // same bucket.
                return (0 * 397) ^ (_sheetItem.SheetId.GetHashCode() * 397) ^ (_sheetItem.ItemId.GetHashCode());
            }
        }
    }
}
