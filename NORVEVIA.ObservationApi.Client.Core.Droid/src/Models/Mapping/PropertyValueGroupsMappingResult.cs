/*
 * Holds mapped property value groups as an enumerable sequence.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class PropertyValueGroupsMappingResult
    {
        public IEnumerable<PropertyValueGroup> PropertyValueGroups { get; set; }
    }
}
