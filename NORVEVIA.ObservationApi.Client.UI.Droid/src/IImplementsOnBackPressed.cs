namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
	/// <summary>
	/// Interface to add basic functionality.
	/// </summary>
	public interface IImplementsOnBackPressed
	{
		/// <summary>
		/// Using for handle the BackAction for your app.
		/// </summary>
		/// <returns>True if the OnBackPressed is intercept by this class. Otherwise return false.</returns>
		bool OnBackPressed();
	}

}
