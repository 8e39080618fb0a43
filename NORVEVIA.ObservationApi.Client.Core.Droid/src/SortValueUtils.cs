/*
 * Turns stored property values into SortValue keys for sorting and filtering items by one sheet
 * property, or into has-photo keys. One constructor takes the property, its values and optionally
 * the code table values that define code order; the other takes photo records. Each lookup finds
 * the first record for the item id, removes it from the working list and converts it according to
 * the property type, returning null when no usable value exists. Because records are consumed,
 * asking again for the same item moves on to its next record or gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class SortValueUtils : IDisposable
    {
        /// <summary>
        /// Optional; when set, code table values sort by their Sequence rather than by their id.
        /// </summary>
        private IEnumerable<CodeTableValue> _propertyCodeTableValues;
        /// <summary>
        /// Working list of this property's values; each lookup removes the entry it matched.
        /// </summary>
        private List<ItemPropertyValue> _propertyValuesForProperty;
        private SheetPropertyView _property;

        private List<ItemPropertyPhoto> _itemPropertyPhotos;

        public SortValueUtils(SheetPropertyView property, List<ItemPropertyValue> propertyValuesForProperty, IEnumerable<CodeTableValue> propertyCodeTableValues = null)
        {
            // Where and ToList build a new list, so removals never touch the caller's list; values
            // of other properties are dropped, e.g. a mix of P1 and P2 values for property P1
            // keeps only the P1 ones.
            propertyValuesForProperty = propertyValuesForProperty.Where(pv => pv.PropertyId == property.PropertyId).ToList();

            _property = property;
            _propertyValuesForProperty = propertyValuesForProperty;
            _propertyCodeTableValues = propertyCodeTableValues;
        }

        /// <summary>
        /// Photo mode leaves _property null, so the property-based lookups would throw on this
        /// instance.
        /// </summary>
        public SortValueUtils(List<ItemPropertyPhoto> itemPropertyPhotos)
        {
            // The photo list is kept by reference, so GetSortValueHasPhotoForItem removes entries
            // from the caller's list.
            _itemPropertyPhotos = itemPropertyPhotos;
        }

        public SortValue GetSortValueForItem(string itemId)
        {
            // Dispatches on the property type id string; unknown type ids give null.
            switch(_property.PropertyTypeId)
            {
                case "decimal":
                    return GetSortValueForDecimalProperty(itemId);
                case "integer":
                    return GetSortValueForIntegerProperty(itemId);
                case "boolean":
                    return GetSortValueForBoolProperty(itemId);
                case "datetime":
                    return GetSortValueForDateTimeProperty(itemId);
                case "string":
                    return GetSortValueForStringProperty(itemId);
                case "codetablevalue":
                    // Sorting code table properties requires the code table values, while
                    // filtering accepts their absence.
                    if (_propertyCodeTableValues == null)
                        throw new ApplicationException("propertyCodeTableValues cannot be null when property is of type CodeTableValue");
                    return GetSortValueForCodeTableProperty(itemId);
                default:
                    return null;
            }
        }
        
        /// <summary>
        /// Same dispatch as GetSortValueForItem, except that code table properties work without
        /// code table values by falling back to the raw code id; RefinementFilterUtil only tests
        /// the result for null.
        /// </summary>
        public SortValue GetSortValueForItemFiltering(string itemId)
        {
            switch(_property.PropertyTypeId)
            {
                case "decimal":
                    return GetSortValueForDecimalProperty(itemId);
                case "integer":
                    return GetSortValueForIntegerProperty(itemId);
                case "boolean":
                    return GetSortValueForBoolProperty(itemId);
                case "datetime":
                    return GetSortValueForDateTimeProperty(itemId);
                case "string":
                    return GetSortValueForStringProperty(itemId);
                case "codetablevalue":
                    return GetSortValueForCodeTableProperty(itemId);                
                default:
                    return null;
            }
        }

        public SortValue GetSortValueHasPhotoForItem(string itemId)
        {
            // Consumes one photo record per call, so an item with two photos reads as 1 twice
            // before reading 0.
            var itemPropertyPhoto = GetAndRemoveItemPropertyPhoto(itemId);
            if(itemPropertyPhoto == null)
            {
                // No photo sorts as 0 and a photo as 1, so ascending order puts items without
                // photos first.
                return new SortValue(0);
            }
            else
            {
                return new SortValue(1);
            }
        }

        private SortValue GetSortValueForDecimalProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);

            // Null for a missing record, a record not flagged as decimal, or a null decimal; every
            // typed getter below follows the same pattern.
            if (propertyValue == null || !propertyValue.IsDecimal || propertyValue.Decimal == null)
                return null;

            return new SortValue(propertyValue.Decimal.Value);
        }

        private SortValue GetSortValueForIntegerProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);

            if (propertyValue == null || !propertyValue.IsInteger || propertyValue.Integer == null)
                return null;

            // The integer becomes a decimal SortValue and compares numerically with this
            // property's other values.
            return new SortValue(propertyValue.Integer.Value);
        }

        private SortValue GetSortValueForStringProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);

            if (propertyValue == null || !propertyValue.IsString || propertyValue.String == null)
                return null;

            return new SortValue(propertyValue.String);
        }

        private SortValue GetSortValueForDateTimeProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);

            if (propertyValue == null || !propertyValue.IsDatetime || propertyValue.Datetime == null)
                return null;

            return new SortValue(propertyValue.Datetime.Value);
        }

        private SortValue GetSortValueForBoolProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);

            if (propertyValue == null || !propertyValue.IsBoolean || propertyValue.Boolean == null)
                return null;

            // True maps to 1 and false to 0, so ascending order lists false before true.
            return new SortValue(propertyValue.Boolean.Value == true ? 1 : 0);
        }

        private SortValue GetSortValueForCodeTableProperty(string itemId)
        {
            ItemPropertyValue propertyValue = GetAndRemoveItemPropertyValue(itemId);
            if (propertyValue == null || !propertyValue.IsCodeTableValue || propertyValue.CodeTableValueId == null)
                return null;

            // Without code table values the code id serves as a string key, which is enough for
            // the null test in filtering.
            if(_propertyCodeTableValues == null)
                return new SortValue(propertyValue.CodeTableValueId);

            var codeTableValue = _propertyCodeTableValues.FirstOrDefault(ctv => ctv.CodeTableValueId == propertyValue.CodeTableValueId);
            // An id absent from the code table yields null, the same as having no value.
            if (codeTableValue == null)
                return null;

            // Sequence gives the code table's own order, e.g. codes with sequences 2 and 1 sort
            // the second one first.
            return new SortValue(codeTableValue.Sequence);
        }

        private ItemPropertyValue GetAndRemoveItemPropertyValue(string itemId)
        {
            // Takes the first match in list order; later records for the same item stay for later
            // calls.
            var propertyValue = _propertyValuesForProperty.FirstOrDefault(pv => pv.ItemId == itemId);
            if (propertyValue == null)
                return null;

            _propertyValuesForProperty.Remove(propertyValue);

            return propertyValue;
        }

        private ItemPropertyPhoto GetAndRemoveItemPropertyPhoto(string itemId)
        {
            var propertyValue = _itemPropertyPhotos.FirstOrDefault(pv => pv.ItemId == itemId);
            if (propertyValue == null)
                return null;

            _itemPropertyPhotos.Remove(propertyValue);

            return propertyValue;
        }

        /// <summary>
        /// Releases the references; any lookup afterwards throws because the lists and property are
        /// null.
        /// </summary>
        public void Dispose()
        {
            _property = null;
            _propertyCodeTableValues = null;
            _propertyValuesForProperty = null;
            _itemPropertyPhotos = null;
        }
    }
}
