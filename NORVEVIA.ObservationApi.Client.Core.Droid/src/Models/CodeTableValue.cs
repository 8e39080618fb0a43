/*
 * Describes one entry of a code table, linked by CodeTableId and ordered within that table by
 * Sequence.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class CodeTableValue : IDbTable, IHasETag
    {
        public string CodeTableValueId { get; set; }
        public string CodeTableId { get; set; }
        public int Sequence { get; set; }
        public string DisplayName { get; set; }
        public string ETag { get; set; }
    }
}
