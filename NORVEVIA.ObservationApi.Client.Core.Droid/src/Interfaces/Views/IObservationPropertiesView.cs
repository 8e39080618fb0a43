/*
 * Shows the properties of a sheet as list items. The presenter can replace all items or refresh
 * one, and can read the current list back.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// A observation properties view.
    /// </summary>
    public interface IObservationPropertiesView
    {
        string UserId { get; }
        string SheetId { get; }

        List<ListViewPropertyItem> Properties { get; }
        void SetItems(ListViewPropertyItem[] items);
        void RefreshProperty(ListViewPropertyItem item);
    }
}
