/*
 * Declares one parameterless callback that an implementer receives when an item selection dialog
 * is dismissed.
 */
namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
	public interface IItemSelectionDialogDismissListener
	{
		void OnItemSelectionDialogDismissed();
	}
}
