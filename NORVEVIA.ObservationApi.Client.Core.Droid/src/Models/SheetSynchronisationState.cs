namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	/// <summary>
	/// Synchronisation state of a sheet. The numeric values are explicit, so stored values keep
	/// their meaning.
	/// </summary>
	public enum SheetSynchronisationState
	{
		/// <summary>
		/// The none
		/// </summary>
		None = 0,
		/// <summary>
		/// The synchronize
		/// </summary>
		Synchronize = 1,
		/// <summary>
		/// The final
		/// </summary>
		Final = 2

	}
}
