/*
 * Property constraint carrying a required DatetimePrecision, serialized under the precision field.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class DatetimeConstraints : PropertyConstraints
    {
        [Required]
        [JsonProperty("precision")]
        public DatetimePrecision Precision { get; set; }
   }
}
