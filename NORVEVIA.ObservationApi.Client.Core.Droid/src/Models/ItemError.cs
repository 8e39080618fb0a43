/*
 * Error row for an item, holding a numeric error code and a message text.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemError : IDbTable
    {
        public string ItemErrorId { get; set; }
        public string ItemId { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
