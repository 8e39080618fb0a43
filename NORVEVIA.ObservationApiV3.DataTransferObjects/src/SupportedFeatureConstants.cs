/*
 * Holds the feature-name strings a service can advertise.
 */
namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public static class SupportedFeatureConstants
    {
        public const string AddSheets = "sheets.add";
        public const string AddLocations = "locations.add";
        public const string AddItems = "items.add";
        public const string AddSubitems = "subitems.add";
        public const string BulkDownload = "bulk.download";
        public const string ContextInformationDownload = "contextInformation.download";

        /// <summary>
        /// Lists all six constants above in declaration order; a new feature constant appears here
        /// only if it is added by hand.
        /// </summary>
        public static readonly string[] All = {
            AddSheets,
            AddLocations,
            AddItems,
            AddSubitems,
            BulkDownload,
            ContextInformationDownload
        };
    }
}
