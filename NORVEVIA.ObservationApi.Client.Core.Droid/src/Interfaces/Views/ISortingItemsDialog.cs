/*
 * Dialog contract whose only member is a Dispose method for releasing the dialog.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ISortingItemsDialog
    {
        void Dispose();
    }
}
