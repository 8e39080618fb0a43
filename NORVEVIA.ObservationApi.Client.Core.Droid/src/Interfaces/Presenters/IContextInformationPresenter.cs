/*
 * Declares the presenter for the context-information screen, adding to the shared observation and
 * Bluetooth contracts. It tracks a current item and navigates to the previous and next items. It
 * reads that item's property values through TryGetPropertyValue and GetItemPropertyValues and
 * saves them with SaveItemPropertyValues. The overview values view is filled by one call and
 * refreshed by another, and IsReadOnly answers per property.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IContextInformationPresenter : IObservationPresenterBase ,IBluetoothPresenter
    {
        string[] PropertyIds { get; }

        SheetPropertyView[] Headers { get; }
        (string Title, string Description) ItemNavigationDisplayTexts { get; }
        void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);
        void OnCreateContextInformationView(IContextInformationView view);
        void OnResumeContextInformationView(IContextInformationView view);
        ObservationOverviewItem GetContextInformationItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item);

        ObservationOverviewItem GetCurrentItem();
        IDictionary<string, MutableValueContainer> GetItemPropertyValues(string itemId);

        void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view);

        string GetPropertyPropertyValueGroupId(string propertyId);

        /// <summary>
        /// Follows the Try pattern: it returns a bool and passes the container back through the out
        /// parameter.
        /// </summary>
        bool TryGetPropertyValue(string propertyId, out MutableValueContainer mutableValueContainer);

        void SaveItemPropertyValues();

        bool IsReadOnly(SheetPropertyView property);

        void NavigateToPreviousObservationItem();

        void NavigateToNextObservationItem();
        void OnDestroyContextInformationView(IContextInformationView view);
    }
}
