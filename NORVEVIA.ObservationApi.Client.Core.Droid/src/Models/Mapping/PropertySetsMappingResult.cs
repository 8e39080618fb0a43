/*
 * Holds mapped property sets and, in a dictionary under string keys, arrays of their set
 * properties.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class PropertySetsMappingResult
    {
        public PropertySet[] PropertySets { get; set; }
        public IDictionary<string, PropertySetProperty[]> PropertySetProperties { get; set; }
    }
}
