/*
 * Value subtype with latitude and longitude as doubles, named by the serializer's default naming
 * because there is no JsonProperty.
 */
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class GpsValue : Value
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
