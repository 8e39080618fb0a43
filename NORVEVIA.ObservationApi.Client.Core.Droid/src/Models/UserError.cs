/*
 * Stores an error for a user about one entity, named by id and type, with a code and a message.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class UserError : IDbTable
    {
        public string UserErrorId { get; set; }
        public string EntityId { get; set; }
        public string EntityType { get; set; }
        public int ErrorCode { get; set; }
        public string Message { get; set; }
        public string UserId { get; set; }
    }
}
