/*
 * Plain row shape linking a user, an item, a property, a value group and a photo; it implements no
 * interface.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ProcessItemPropertyPhotoTempTable
    {
        public string UserId { get; set; }
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string PropertyValueGroupId { get; set; }
        public string PhotoId { get; set; }
    }
}
