/*
 * Constraint row holding the GPS accuracy limit for a property.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class GpsConstraints : PropertyConstraints, IDbTable
    {
        public decimal? Accuracy { get; set; }
    }
}
