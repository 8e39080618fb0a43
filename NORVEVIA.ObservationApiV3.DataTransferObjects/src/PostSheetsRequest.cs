/*
 * Batch request carrying a required array of PostSheetsRequestSheet entries under sheets.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostSheetsRequest
    {
        [Required]
        [JsonProperty("sheets")]
        public PostSheetsRequestSheet[] Sheets { get; set; }
   }
}
