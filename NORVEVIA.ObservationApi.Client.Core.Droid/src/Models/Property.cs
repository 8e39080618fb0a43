/*
 * Property row naming its type. Constraints is marked Ignore, so it is not a column and must be
 * filled separately after loading.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Property : IDbTable, IHasETag
    {
        public string PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyTypeId { get; set; }
        public bool IsSingleValueProperty { get; set; }
        public string ETag { get; set; }
        [Ignore] public PropertyConstraints Constraints { get; set; }
    }
}
