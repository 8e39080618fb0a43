/*
 * Wraps a sheet list entry with a mutable selection flag and a fixed copy of the flag's starting
 * value.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Models.View
{
    public class SelectableListViewSheetItem
    {
        public bool Selected { get; set; }
        readonly ListViewSheetItem _listViewSheetItem;
        public ListViewSheetItem ListViewSheetItem => _listViewSheetItem;
        readonly bool _previousSelected;
        public bool PreviousSelected => _previousSelected;

        public SelectableListViewSheetItem(ListViewSheetItem listViewSheetItem, bool isSelected)
        {
            _listViewSheetItem = listViewSheetItem;
            // Both begin equal, so comparing them later shows whether Selected has changed.
            _previousSelected = isSelected;
            Selected = isSelected;
        }
    }
}
