/*
 * Marks a clickable view with its role (edit location, sheet or add sheet) and its ids so one
 * shared click listener can route taps.
 */
using Java.Lang;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets
{
    public class ClickableViewTag : Object
    {
        public const string ClickableTypeEditLocation = "EditLocation";
        public const string ClickableTypeSheet = "Sheet";
        public const string ClickableTypeAddSheet = "AddSheet";
        public string Type { get; set; }
        public string Id { get; set; }
        // only for ClickableTypeSheet needed
        public string GroupId { get; set; }
    }
}
