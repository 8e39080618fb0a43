/*
 * Holds the location owners produced by a mapping.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class LocationOwnerMappingResult
    {
        public LocationOwner[] LocationOwners { get; set; }
    }
}
