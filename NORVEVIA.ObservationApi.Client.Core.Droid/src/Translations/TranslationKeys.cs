/*
 * Constant lookup keys for translations, grouped into REST resource names and UI labels. Because
 * they are const, their values are compiled into callers, so changing a value means rebuilding
 * every dependent assembly.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
	public static class TranslationKeys
	{
		#region Rest
		/// <summary>
		/// Resource keys come in singular and plural pairs and are written in lowercase with
		/// hyphens between words.
		/// </summary>
		public const string PropertyTypes = "property-types";
		public const string PropertyType = "property-type";

		public const string Properties = "properties";
		public const string Property = "property";

		public const string PropertySet = "property-set";
		public const string PropertySets = "property-sets";

		public const string PropertyValue = "property-value";
		public const string PropertyValues = "property-values";

		public const string PropertyValueGroups = "property-value-groups";
		public const string PropertyValueGroup = "property-value-group";

		public const string CodeTable = "code-table";
		public const string CodeTables = "code-tables";

		public const string Users = "users";
		public const string User = "user";

		public const string Trial = "trial";
		public const string Trials = "trials";

		public const string Location = "location";
		public const string Locations = "locations";

		/// <summary>
		/// Unlike the other resource keys, the location owner keys have no hyphen between words.
		/// </summary>
		public const string LocationOwners = "locationowners";
		public const string LocationOwner = "locationowner";

		public const string Sheet = "sheet";
		public const string Sheets = "sheets";

		public const string Item = "item";
		public const string Items = "items";

		public const string Subitem = "subitem";
		public const string Subitems = "subitems";

		public const string Photo = "photo";
		/// <summary>
		/// The photo keys end the resource group; every key string in this class differs from every
		/// other.
		/// </summary>
		public const string Photos = "photos";
		#endregion

		#region UI

		/// <summary>
		/// UI keys are lowercase phrases with spaces between words rather than hyphens.
		/// </summary>
		public const string SelectTrial = "select trial";

		public const string SelectLocation = "select location";

		public const string AddSheet = "add sheet";

		public const string EditSheet = "edit sheet";

		public const string SheetName = "sheet name";

		public const string SheetDate = "sheet date";

		public const string SheetDescription = "sheet description";

        public const string ContextInformations = "context informations";

        #endregion
    }
}
