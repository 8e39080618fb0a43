using System;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
	/// <summary>
	/// Delegate to handle Sheet item clicks.
	/// </summary>
	/// <param name="sheetId">The Sheet id.</param>
	/// <param name="locationId">The Location Id for the given Sheet.</param>
	public delegate void SheetClickDelegate(string sheetId, string locationId);

	/// <summary>
	/// Delegate to handle Sheet item long clicks.
	/// </summary>
	/// <param name="view">The View.</param>
	/// <param name="sheetId">The Sheet Id.</param>
	/// <param name="locationId">The Location Id for the given Sheet.</param>
	public delegate void SheetLongClickDelegate(View view, string sheetId, string locationId);

	/// <summary>
	/// Delegate to handle the Edit Location option click for a given sheet item.
	/// </summary>
	/// <param name="locationId">The Location Id for the given Sheet.</param>
	public delegate void EditLocationDelegate(string locationId);
}
