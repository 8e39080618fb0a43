/*
 * Error row for one item property value, holding an error code and a message.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemPropertyValueError : IDbTable
    {
        public string PropertyValueErrorId { get; set; }
        public string ItemPropertyValueId { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
