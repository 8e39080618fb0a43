/*
 * Closing hands back a location owner id, and errors are shown with a title and message.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddLocationOwnerView
    {
        string LocationOwnerDisplayName { get; }
        void ShowErrorMessage(string title, string errorMessage);
        void Close(string locationOwnerId);
    }
}
