using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    /// <summary>
    /// The communication interface to the <see cref="IRefineSelectPropertiesView"/>'s presenter.
    /// </summary>
    public interface ISelectPropertiesPresenter
    {
        /// <summary>
        /// Properties the user may pick to show; subitem properties only apply while
        /// IsRefineSubitemPropertiesEnabled is true.
        /// </summary>
        SheetPropertyView[] RefinableItemProperties { get; }
        SheetPropertyView[] RefinableSubitemProperties { get; }
        bool IsRefineSubitemPropertiesEnabled { get; }

        /// <summary>
        /// Validate the selected properties. Show a view error message when no property is selected.
        /// </summary>
        /// <param name="view"></param>
        /// <returns>True when the user has selected at least one property, else false.</returns>
        bool ValidateSelectedProperties(ICanShowMessageToUser view);

        // Lifecycle methods
        void OnResumeObservationOverviewSelectPropertiesView(IRefineSelectPropertiesView view, PropertiesViewMode mode);

        /// <summary>
        /// Leaves the earlier property selection unchanged.
        /// </summary>
        void Cancel();
    }
}
