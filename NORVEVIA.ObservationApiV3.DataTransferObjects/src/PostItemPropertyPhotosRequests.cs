/*
 * Request and response types for posting one item property photo. The request names the item,
 * property and value group, creation time, user, file name and a string under bytes. The response
 * returns photoId, fileName and an error array that is never null.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class PostItemPropertyPhotosRequest
    {
        [Required]
        [JsonProperty("itemId")]
        public string ItemId { get; set; }

        [Required]
        [JsonProperty("prpId")]
        public string PropertyId { get; set; }

        /// <summary>
        /// pvgId is required here, whereas in ItemPropertyPhoto it is optional.
        /// </summary>
        [Required]
        [JsonProperty("pvgId")]
        public string PropertyValueGroupId { get; set; }

        [Required]
        [JsonProperty("created")]
        public DateTime DateTimeCreated { get; set; }

        [Required]
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [Required]
        [JsonProperty("bytes")]
        public string EncodedBytes { get; set; }

        [Required]
        [JsonProperty("fileName")]
        public string FileName { get; set; }
   }


    public class PostItemPropertyPhotosResponse
    {
        [Required]
        [JsonProperty("photoId")]
        public string PhotoId { get; set; }

        [Required]
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// Errors returns a new empty array when the backing field is null, so a response with no
        /// errors serializes errors as [].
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
}
