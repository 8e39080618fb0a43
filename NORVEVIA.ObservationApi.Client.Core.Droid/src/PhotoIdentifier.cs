/*
 * Groups the four strings that identify one photo: item, property, property value group and file
 * name.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class PhotoIdentifier
    {
        public string ItemId { get; set; }
        public string PropertyId { get; set; }
        public string PropertyValueGroupId { get; set; }
        public string FileName { get; set; }
    }
}
