/*
 * Property type row with an id, a name and an ETag.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class PropertyType : IDbTable, IHasETag
    {
        public string PropertyTypeId { get; set; }
        public string Name { get; set; }
        public string ETag { get; set; }
    }
}
