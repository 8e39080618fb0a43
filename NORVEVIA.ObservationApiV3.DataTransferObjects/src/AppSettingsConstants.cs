namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    /// <summary>
    /// Keys for the app settings sent in ServiceInformation.
    /// </summary>
    public static class AppSettingsConstants
    {
        /// <summary>
        /// The max length of an item display name
        /// </summary>
        public const string ItemDisplayNameMaxLength = "item.displayname.maxlength";

        /// <summary>
        /// Location Property Values are owned by the user submitting the property value
        /// </summary>
        public const string LocationPropertyValuesAreOwnedByUser = "locationpropertyvalues.ownedby.user";
    }
}
