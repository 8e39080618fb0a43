/*
 * Exposes the entered values of a new item, read-only, with its trial id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddItemView
    {
        string TrialId { get; }
        string ItemId { get; }
        string DisplayName { get; }
        string Barcode { get; }
        string ItemDescription { get; }
    }
}
