/*
 * Row pairing a proxy user id with a user id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ProxyUser : IDbTable
    {
        public string ProxyUserId { get; set; }
        public string UserId { get; set; }
    }
}
