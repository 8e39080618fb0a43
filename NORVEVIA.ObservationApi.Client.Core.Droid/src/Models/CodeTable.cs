/*
 * Stores one code table row with a name and an ETag; ToString shows only the id, for logging.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class CodeTable : IDbTable, IHasETag
    {
        public string CodeTableId { get; set; }
        public string Name { get; set; }
        public string ETag { get; set; }

        public override string ToString()
        {
            return $"CodeTable: '{CodeTableId}'";
        }
    }
}
