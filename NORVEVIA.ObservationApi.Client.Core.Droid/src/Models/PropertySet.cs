/*
 * Property set row holding only its id and an ETag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class PropertySet : IDbTable, IHasETag
    {
        public string PropertySetId { get; set; }
        public string ETag { get; set; }
    }
}
