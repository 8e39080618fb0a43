/*
 * Holds mapped properties and their property constraints as separate arrays.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class PropertiesMappingResult
    {
        public Property[] Properties { get; set; }
        public PropertyConstraints[] PropertyConstraints { get; set; }
    }
}
