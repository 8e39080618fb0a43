/*
 * Holds mapped property types as an enumerable sequence.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class PropertyTypesMappingResult
    {
        public IEnumerable<PropertyType> PropertyTypes { get; set; }
    }
}
