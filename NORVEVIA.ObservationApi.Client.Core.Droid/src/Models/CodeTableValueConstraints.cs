/*
 * Constraint row tying a property to the code table that supplies its values.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class CodeTableValueConstraints : PropertyConstraints, IDbTable
    {
        public string CodeTableId { get; set; }
    }
}
