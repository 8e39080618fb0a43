/*
 * Stores one error row tied to a location property value by its id, holding a numeric code and a
 * message.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class LocationPropertyValueError : IDbTable
    {
        public string LocationPropertyValueErrorId { get; set; }
        public string LocationPropertyValueId { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
    }
}
