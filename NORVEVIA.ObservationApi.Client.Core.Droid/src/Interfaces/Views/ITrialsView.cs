using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Defines a contract for the view that holds all trials.
	/// </summary>
	public interface ITrialsView : ISynchronizableView
	{
		/// <summary>
		/// Called when the trials are updated.
		/// </summary>
		void OnTrialsUpdated();

		/// <summary>
		/// Shows tips as kind of splash screen
		/// </summary>
		void ShowTipsView();
	}
}
