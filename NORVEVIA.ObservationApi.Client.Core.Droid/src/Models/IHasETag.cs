/*
 * Contract for objects that expose a read-only ETag string.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public interface IHasETag
    {
        string ETag { get; }
    }
}
