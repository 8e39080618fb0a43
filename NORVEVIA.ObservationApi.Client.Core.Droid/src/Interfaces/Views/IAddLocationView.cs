/*
 * View contract for adding a location: it shows the owner's name, reports errors, and closes with
 * a location id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddLocationView
    {
        string LocationDisplayName { get; }

        void SetLocationOwnerName(string locationOwnerDisplayName);
        void ShowErrorMessage(string title, string errorMessage);
        void Close(string locationId);
    }
}
