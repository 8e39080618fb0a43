/*
 * Constraint row recording the datetime precision allowed for a property.
 */
using NORVEVIA.ObservationApiV3.DataTransferObjects;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class DatetimeConstraints : PropertyConstraints, IDbTable
    {
        public DatetimePrecision Precision { get; set; }
    }
}
