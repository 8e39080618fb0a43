/*
 * Base for per-property constraint rows; ToString defaults to an empty string.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public abstract class PropertyConstraints
    {
        public string PropertyId { get; set; }

        public override string ToString()
        {
            return "";
        }
    }
}
