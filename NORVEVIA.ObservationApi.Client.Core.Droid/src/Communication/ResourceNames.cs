/*
 * Builds the relative request paths used by the API facade. Most paths are properties that prefix
 * ApiVersions.CurrentApiVersion with no leading slash, so they resolve against the HttpClient base
 * address and follow a version change on the next read. ServiceInformation and IsAlive are fixed
 * fields with no version prefix, set once when the type is initialized.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public static class ResourceNames
    {
        /// <summary>
        /// Photo downloads add "/" and an id after this path. A single sheet is addressed the same
        /// way from Sheets.
        /// </summary>
        public static string Photos
        {
            get { return ApiVersions.CurrentApiVersion + "/photos"; }
        }

        public static string CurrentUser
        {
            get { return ApiVersions.CurrentApiVersion + "/currentuser"; }
        }

        public static string ItemPropertyValues
        {
            get { return ApiVersions.CurrentApiVersion + "/itempropertyvalues"; }
        }

        public static string LocationPropertyValues
        {
            get { return ApiVersions.CurrentApiVersion + "/locationpropertyvalues"; }
        }

        public static string Items
        {
            get { return ApiVersions.CurrentApiVersion + "/items"; }
        }

        public static string Subitems
        {
            get { return ApiVersions.CurrentApiVersion + "/subitems"; }
        }

        public static string Properties
        {
            get { return ApiVersions.CurrentApiVersion + "/properties"; }
        }

        public static string PropertySets
        {
            get { return ApiVersions.CurrentApiVersion + "/propertysets"; }
        }

        public static string PropertyTypes
        {
            get { return ApiVersions.CurrentApiVersion + "/propertytypes"; }
        }

        public static string PropertyValueGroups
        {
            get { return ApiVersions.CurrentApiVersion + "/propertyvaluegroups"; }
        }

        public static string Locations
        {
            get { return ApiVersions.CurrentApiVersion + "/locations"; }
        }

        public static string LocationOwners
        {
            get { return ApiVersions.CurrentApiVersion + "/locationowners"; }
        }

        public static string Trials
        {
            get { return ApiVersions.CurrentApiVersion + "/trials"; }
        }

        public static string Sheets
        {
            get { return ApiVersions.CurrentApiVersion + "/sheets"; }
        }

        public static string CodeTables
        {
            get { return ApiVersions.CurrentApiVersion + "/codetables"; }
        }

        public static string ItemPropertyPhotos
        {
            get { return ApiVersions.CurrentApiVersion + "/itempropertyphotos"; }
        }

        public static string ContextInformations
        {
            get { return ApiVersions.CurrentApiVersion + "/contextinformations"; }
        }
        public static string ContextInformationHeaders
        {
            get { return ApiVersions.CurrentApiVersion + "/contextinformationheaders"; }
        }

        /// <summary>
        /// These two are readonly fields rather than properties, so they never include the API
        /// version and do not change if the version changes.
        /// </summary>
        public static readonly string ServiceInformation = "serviceinformation";

        public static readonly string IsAlive = "isalive";

        public static string Download
        {
            get { return ApiVersions.CurrentApiVersion + "/download"; }
        }
    }
}
