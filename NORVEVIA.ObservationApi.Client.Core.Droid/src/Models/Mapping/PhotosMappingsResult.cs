/*
 * Holds mapped photos together with the proxy users returned alongside them.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class PhotosMappingsResult
    {
        public Photo[] Photos { get; set; }
        
        public ProxyUser[] Users { get; set; }
    }
}
