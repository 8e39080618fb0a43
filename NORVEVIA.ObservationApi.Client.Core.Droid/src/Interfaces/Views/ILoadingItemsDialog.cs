/*
 * Declares Dispose but not IDisposable, so a using statement rejects it.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface ILoadingItemsDialog
    {
        void Dispose();
    }
}
