/*
 * Bundles arrays of property types, property sets, properties, code tables, property value groups,
 * locations, location owners, context headers and information, trials, sheets, items and photos
 * into one response.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class DownloadResponse
    {
        /// <summary>
        /// None of these properties carries JsonProperty, so their JSON names follow the
        /// serializer's naming settings.
        /// </summary>
        public PropertyType[] PropertyTypes { get; set; }

        public PropertySet[] PropertySets { get; set; }

        public Property[] Properties { get; set; }

        public CodeTable[] Codetables { get; set; }

        public PropertyValueGroup[] PropertyValueGroups { get; set; }

        public Location[] Locations { get; set; }

        public LocationOwner[] LocationOwners { get; set; }

        /// <summary>
        /// Context headers and context information use types from the V4 namespace, unlike the
        /// other arrays here.
        /// </summary>
        public NORVEVIA.ObservationApiV3.DataTransferObjects.V4.Header[] ContextInformationHeaders { get; set; }

        public NORVEVIA.ObservationApiV3.DataTransferObjects.V4.ContextInformation[] ContextInformations { get; set; }

        public Trial[] Trials { get; set; }

        public Sheet[] Sheets { get; set; }

        public Item[] Items { get; set; }

        public Photo[] Photos { get; set; }
   }
}
