namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
	/// <summary>
	/// Receives clicks on a property's value view; sheetItemId may be absent for properties outside
	/// a sheet item.
	/// </summary>
	public interface IOnValueViewClickedListener
	{
		/// <summary>
		/// Called when the value view in the PropertyAdapter item is clicked.
		/// </summary>
		/// <param name="propertyId">The property id.</param>
		/// <param name="sheetItemId">The Sheet Item Id (optional).</param>
		/// <param name="rowPosition">The row position.</param>
		void OnValueViewClicked(string propertyId, string sheetItemId, int rowPosition);
	}
}
