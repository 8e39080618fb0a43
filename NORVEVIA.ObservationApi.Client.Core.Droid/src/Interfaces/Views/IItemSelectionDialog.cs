/*
 * An item selection dialog only needs to be closable here.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IItemSelectionDialog
    {
        void CloseDialog();
    }
}
