/*
 * Places a property in a property set at a Sequence position, with read-only and photo flags.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class PropertySetProperty : IDbTable, IHasETag
    {
        public string PropertySetId { get; set; }
        public string PropertyId { get; set; }
        public int Sequence { get; set; }
        public bool IsReadOnly { get; set; }
        public bool PhotosAvailable { get; set; }
        public string ETag { get; set; }
    }
}
