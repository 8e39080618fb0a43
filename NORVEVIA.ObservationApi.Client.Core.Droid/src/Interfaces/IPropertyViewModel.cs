/*
 * Declares the view-model shape for one property: its id, name, property type id, whether it holds
 * a single value, and its constraints, all settable.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface IPropertyViewModel
    {
        string PropertyId { get; set; }
        string Name { get; set; }
        string PropertyTypeId { get; set; }
        bool IsSingleValueProperty { get; set; }
        PropertyConstraints Constraints { get; set; }
    }
}
