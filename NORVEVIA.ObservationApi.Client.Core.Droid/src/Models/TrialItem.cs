/*
 * Places an item in a trial at a sequence position, flags whether it is a subitem, and holds a
 * context information id.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class TrialItem : IDbTable, IHasETag
    {
        public string TrialId { get; set; }
        public string ItemId { get; set; }
        public int Sequence { get; set; }
        public bool IsSubitem { get; set; }
        public string ContextInformationId { get; set; }
        public string ETag { get; set; }
    }
}
