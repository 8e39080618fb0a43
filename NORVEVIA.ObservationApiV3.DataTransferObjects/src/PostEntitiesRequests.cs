/*
 * Response types for batch posts. IdMappings and Errors substitute empty arrays for null, so
 * readers never see null collections.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostEntitiesResponse
    {
        /// <summary>
        /// This backing field may hold null, but the getter below returns a new empty array in that
        /// case, which serializes as [].
        /// </summary>
        private IdMappingDto[] _idMappings = null;
        [Required]
        [JsonProperty("ids")]
        public IdMappingDto[] IdMappings {                                 get
            {
                return _idMappings ?? new IdMappingDto[0];
            }
            set
            {
                _idMappings = value;
            } }

        /// <summary>
        /// Follows the same null-to-empty pattern as IdMappings, and each read while unset
        /// allocates a fresh empty array.
        /// </summary>
        private PostEntityErrorDto[] _errors = null;
        [Required]
        [JsonProperty("errors")]
        public PostEntityErrorDto[] Errors  
        {
            get
            {
                return _errors ?? new PostEntityErrorDto[0];
            }
            set
            {
                _errors = value;
            }
        }
    }

    public class PostEntityErrorDto
    {
        [JsonProperty("entityId")]
        public string EntityId { get; set; }

        [JsonProperty("code")]
        public int ErrorCode { get; set; }

        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// A bool is never null, so this field is always written despite NullValueHandling.Ignore,
        /// and missing input reads as false.
        /// </summary>
        [JsonProperty("showToUser", NullValueHandling = NullValueHandling.Ignore)]
        public bool ShowMessageToUser { get; set; }
    }
}
