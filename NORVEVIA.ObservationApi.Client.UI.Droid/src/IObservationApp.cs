using System;
using Android.App;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
	/// <summary>
	/// Observation app interface.
	/// </summary>
	[Obsolete("Temporarily using static classes instead.")]
	public interface IObservationApp
	{
		/// <summary>
		/// Starts the login activity.
		/// </summary>
		/// <param name="callingActivity">The calling activity.</param>
		void StartLoginActivity(Activity callingActivity);

		/// <summary>
		/// Navigates up to the login activity.
		/// </summary>
		/// <param name="callingActivity">The calling activity.</param>
		void NavigateUpToLoginActivity(Activity callingActivity);

		/// <summary>
		/// Gets the login activity type.
		/// </summary>
		/// <returns></returns>
		Type GetLoginActivityType();
	}
}
