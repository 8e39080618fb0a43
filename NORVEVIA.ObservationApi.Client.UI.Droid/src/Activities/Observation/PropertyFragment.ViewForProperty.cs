using System;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public partial class PropertyFragment
    {
        /// <summary>
        /// Property types for the overview's property dialog. They are the item and subitem types,
        /// so photos, read-only state and saving on pause follow the same rules as in the pager.
        /// </summary>
        public const int ObservationOverview = PropertyFragmentPropertyType.ItemProperty;
        public const int ObservationOverviewSubItem = PropertyFragmentPropertyType.SubitemProperty;

        /// <summary>
        /// Read-only properties always get ReadOnlyView regardless of type; otherwise the view type
        /// registered for the property type id is built by reflection (as in
        /// EditMutableValueContainerFragment).
        /// </summary>
        private ValueContainerViewBase GetViewForProperty(SheetPropertyView property)
        {
            if (IsReadOnly(property))
            {
                return new ReadOnlyView(Context, property);
            }

            string propertyTypeId = property.PropertyTypeId;
            Type viewType = ObservationApiContext.GetViewType.GetViewTypeForPropertyTypeId(propertyTypeId);
            if (viewType == null) throw new InvalidOperationException($"View type not found for propertytypeid: '{propertyTypeId}'");

            object newObject;
            try
            {
                // The view type must have a constructor taking a context and the property, in
                // that order.
                newObject = Activator.CreateInstance(viewType, Context, property);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"unable to instantiate object of type: '{viewType.FullName}'", e);
            }

            if (newObject is ValueContainerViewBase valueContainerBase) return valueContainerBase;

            throw new InvalidOperationException($"unable to cast instantiated object of type: '{viewType.FullName}' to a PropertyValueViewBase");
        }
    }
}
