/*
 * Identified by property id, it refreshes its value or shows an error.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IPropertyView
    {
        string PropertyId { get; }
        void UpdatePropertyValue();

        void ShowErrorMessageToUser(string message);
    }
}
