/*
 * Link row assigning a location to a trial, with an ETag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class TrialLocation : IDbTable, IHasETag
    {
        public string TrialId { get; set; }
        public string LocationId { get; set; }
        public string ETag { get; set; }
    }
}
