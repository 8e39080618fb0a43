/*
 * Plain data holder for one property value in an overview, with item and property ids, display
 * text and flags.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewValue
    {
        public string ItemId { get; set; }

        public string PropertyId { get; set; }
        public string PropertyValueDisplayName { get; set; }
        public bool HasPhoto { get; set; }
        public bool AllowEdit { get; set; }
        public bool IsLastItemProperty { get; set; }
        public bool IsReadOnlyProperty { get; set; }
    }
}
