using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// A user is every registered person but a not logged in user is also a user.
    /// </summary>
    public class User : IDbTable, IHasETag
    {
        /// <summary>
        /// Only the id, name and ETag are stored; Password is kept in memory.
        /// </summary>
        public string UserId { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// A user only stores the password if he wants to be logged in automatically.
        /// </summary>
        [Ignore]
        public string Password { get; set; }
        public string ETag { get; set; }
    }
}
