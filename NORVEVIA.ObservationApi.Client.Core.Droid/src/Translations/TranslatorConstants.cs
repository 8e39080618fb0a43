/*
 * Shared keys for the fixed terms passed to Translator. Each one wraps the exact key that is
 * looked up in the app's translations JSON. Most terms come in singular and plural pairs, so an
 * app-specific file can rename both forms separately. When no file defines a key, Translator
 * returns the key text itself, lowercased under the default style. These are static readonly
 * instances, so every caller passes the same object for a term.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
    public static class TranslatorConstants
    {
        /// <summary>
        /// When no translations file maps a hyphenated key such as this one, the key text is shown
        /// as is, hyphen included.
        /// </summary>
        public static readonly ITranslatable PropertyType = new Translatable("property-type");
        public static readonly ITranslatable PropertyTypes = new Translatable("property-types");
        
        public static readonly ITranslatable Property = new Translatable("property");
        public static readonly ITranslatable Properties = new Translatable("properties");
        
        public static readonly ITranslatable PropertySet = new Translatable("property-set");
        public static readonly ITranslatable PropertySets = new Translatable("property-sets");
        
        public static readonly ITranslatable PropertyValue = new Translatable("property-value");
        public static readonly ITranslatable PropertyValues = new Translatable("property-values");
        
        public static readonly ITranslatable User = new Translatable("user");
        public static readonly ITranslatable Users = new Translatable("users");

        public static readonly ITranslatable PropertyValueGroup = new Translatable("property-value-group");
        public static readonly ITranslatable PropertyValueGroups = new Translatable("property-value-groups");

        public static readonly ITranslatable CodeTable = new Translatable("code-table");
        public static readonly ITranslatable CodeTables = new Translatable("code-tables");

        public static readonly ITranslatable Trial = new Translatable("trial");
        public static readonly ITranslatable Trials = new Translatable("trials");

        public static readonly ITranslatable Location = new Translatable("location");
        public static readonly ITranslatable Locations = new Translatable("locations");

        /// <summary>
        /// This key has no separator between its two words, so a translations file must use exactly
        /// "locationowners".
        /// </summary>
        public static readonly ITranslatable LocationOwners = new Translatable("locationowners");
        public static readonly ITranslatable LocationOwner = new Translatable("locationowner");


        public static readonly ITranslatable Sheet = new Translatable("sheet");
        public static readonly ITranslatable Sheets = new Translatable("sheets");

        public static readonly ITranslatable Item = new Translatable("item");
        public static readonly ITranslatable Items = new Translatable("items");

        public static readonly ITranslatable Subitem = new Translatable("subitem");
        public static readonly ITranslatable Subitems = new Translatable("subitems");

        public static readonly ITranslatable Photo = new Translatable("photo");
        public static readonly ITranslatable Photos = new Translatable("photos");

        /// <summary>
        /// Keys may contain spaces. The JSON lookup matches them exactly, so "select trial" and
        /// "Select Trial" are different keys.
        /// </summary>
        public static readonly ITranslatable SelectTrial = new Translatable("select trial");
        public static readonly ITranslatable SelectLocation = new Translatable("select location");
        
        /// <summary>
        /// These phrase keys also serve as their own fallback text when no translations file
        /// defines them.
        /// </summary>
        public static readonly ITranslatable AddSheet = new Translatable("add sheet");
        public static readonly ITranslatable EditSheet = new Translatable("edit sheet");
        public static readonly ITranslatable SheetName = new Translatable("sheet name");
        public static readonly ITranslatable SheetDate = new Translatable("sheet date");
        public static readonly ITranslatable SheetDescription = new Translatable("sheet description");

        public static readonly ITranslatable ContextInformations = new Translatable("context informations");
    }
}
