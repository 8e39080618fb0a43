/*
 * Carries mapped items along with their property photos (arrays in a dictionary under string
 * keys), property values, extra infos and proxy users.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class ItemsMappingResult
    {
        public Item[] Items { get; set; }
        
        public IDictionary<string, ItemPropertyPhoto[]> ItemPropertyPhotos { get; set; }
        
        public ItemPropertyValue[] ItemPropertyValues { get; set; }

        public ItemExtraInfo[] ExtraInfos { get; set; }
        
        public ProxyUser[] Users { get; set; }
    }
}
