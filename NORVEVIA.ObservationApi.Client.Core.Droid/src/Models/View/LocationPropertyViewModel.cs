using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models.View
{
    /// <summary>
    /// Location property shown in order of Sequence; Constraints is loaded apart and never stored.
    /// </summary>
    public class LocationPropertyViewModel : IPropertyViewModel
    {
        public string PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyTypeId { get; set; }

        /// <summary>
        /// True if the property has a single value, false if it has multiple values.
        /// </summary>
        /// <value><c>true</c> if is single value property; otherwise, <c>false</c>.</value>
        public bool IsSingleValueProperty { get; set; }

        [Ignore]
        public PropertyConstraints Constraints { get; set; }

        public int Sequence { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
