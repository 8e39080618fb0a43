/*
 * Defines three distinct integer property-type codes, 1 through 3, as compile-time constants.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
	public static class PropertyFragmentPropertyType
	{
		public const int ItemProperty = 1;
		public const int SubitemProperty = 2;
		public const int DefaultProperty = 3;
	}
}
