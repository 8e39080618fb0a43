/*
 * Pairs a sheet property, fixed at construction, with a selection flag that starts as true.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.View
{
    public class SelectableProperty
    {
        public bool Selected { get; set; }
        public SheetPropertyView Property { get; private set; }

        public SelectableProperty(SheetPropertyView property)
        {
            Property = property;
            Selected = true;
        }
    }
}
