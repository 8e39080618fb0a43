/*
 * Tells its presenter which item the extra info view shows.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IItemExtraInfoView
    {
        string ItemId { get; }
    }
}
