/*
 * Links a photo to an item property within a value group, and flags whether the photo still needs
 * to be uploaded.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ItemPropertyPhoto : IDbTable
    {
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string PropertyValueGroupId { get; set; }
        public string PhotoId { get; set; }
        public string ETag { get; set; }
        public bool PhotoNeedsToBeUploaded { get; set;  }
    }
}
