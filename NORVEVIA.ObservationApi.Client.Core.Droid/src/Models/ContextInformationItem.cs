/*
 * Named entry under a ContextInformationId, with Sequence giving its position among sibling
 * entries.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ContextInformationItem : IDbTable
    {
        public string ContextInformationItemId { get; set; }
        public string ContextInformationId { get; set; }
        public string Name { get; set; }
        public int Sequence { get; set; }
    }
}
