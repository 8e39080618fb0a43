/*
 * Exposes the entered subitem values, with the parent item id and both an entered and a calculated
 * display name.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddSubitemView
    {
        string ParentItemId { get; }

        string ItemId { get; }

        string DisplayName { get; }
        string CalculatedDisplayName { get; }
        string Barcode { get; }
        string SubitemDescription { get; }
    }
}
