using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// Every view that wants to set the footer to the user needs to this interface.
    /// </summary>
    public interface IConfigureFooterView
    {
        /// <summary>
        /// selectedPropertyIds lists which of the given properties are already shown in the footer.
        /// </summary>
        void SetProperties(List<SheetPropertyView> properties, string[] selectedPropertyIds);

        /// <summary>
        /// The view will be dismissed after save.
        /// </summary>
        void DismissAfterSave();
        void SetShowFooterSwitch(bool showFooter);
    }
}
