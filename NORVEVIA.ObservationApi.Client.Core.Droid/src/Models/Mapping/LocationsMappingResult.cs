/*
 * Holds mapped locations together with their property values and the proxy users returned
 * alongside them.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class LocationsMappingResult
    {
        public Location[] Locations { get; set; }
        
        public LocationPropertyValue[] LocationPropertyValues { get; set; }
        
        public ProxyUser[] Users { get; set; }
    }
}
