/*
 * Adds an optional maximum length and a pattern string to property constraints.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class StringConstraints : PropertyConstraints, IDbTable
    {
        public int? MaxLength { get; set; }
        public string RegEx { get; set; }
    }
}
