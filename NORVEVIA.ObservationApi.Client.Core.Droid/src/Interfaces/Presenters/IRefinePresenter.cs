/*
 * Declares the presenter contract behind the refine screens. The filter and sort views each report
 * their resume to it and pass their chosen options back through setters, and the refinement can be
 * cancelled.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IRefinePresenter
    {
        bool IsRefineSubitemPropertiesEnabled { get; }
        bool IsSubitemRefinementAllowed { get; }

        void SetObservationItemRefinement(IRefineFilterView view, ItemRefinement itemRefinement);

        void OnResumeSortView(IRefineSortView view);
        void SetSortOptions(IRefineSortView view, SheetRefinementSortOptions options);

        void CancelRefine();

        void OnResumeFilterView(IRefineFilterView view);
        void SetFilterOptions(IRefineFilterView view, RefinementFilterOptions options);
        ItemRefinement CurrentItemRefinement { get; }
    }
}
