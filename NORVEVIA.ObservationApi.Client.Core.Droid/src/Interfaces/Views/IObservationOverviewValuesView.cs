/*
 * The presenter reads the user and property ids and supplies the properties with per-item values.
 * After sorting, it refreshes the values, passing the sorted property's id and the selected row
 * index.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IObservationOverviewValuesView
    {
        string UserId { get; }
        string[] PropertyIds { get; }

        void SetProperties(IEnumerable<SheetPropertyView> properties, List<ObservationOverviewItem> valuesForView);

        void OnSortingItemsFinished(int selectedItemIndex);

        void RefreshValuesForView(List<ObservationOverviewItem> valuesForView, string sortedPropertyId);
    }
}
