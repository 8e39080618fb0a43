/*
 * Link row pairing a context-information id with a header id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ContextInformationHeader : IDbTable
    {
        public string ContextInformationId { get; set; }
        public string HeaderId { get; set; }
    }
}
