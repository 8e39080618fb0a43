/*
 * View contract that is told when items have been updated and asked to close with a success flag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	public interface ISelectFilteredItemsView
	{
		void OnItemsUpdated();

		void Close(bool success);
	}
}
