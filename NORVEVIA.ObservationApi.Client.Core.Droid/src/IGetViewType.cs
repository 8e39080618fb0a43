using System;
namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// This interface is used to determine which view can be used to set the property value for a specific PropertyType.
    /// </summary>
    public interface IGetViewType
    {
        /// <summary>
        /// Returns the view type used to edit values of the given property type id.
        /// </summary>
        Type GetViewTypeForPropertyTypeId(string propertyTypeId);
    }
}
