/*
 * Drives the sort and filter screens of the refine flow. Both resume methods fill their view from
 * the shared sheet item loader: its properties, current sort or filter options and item
 * refinement. The setters write the user's choices back into the loader's existing option objects
 * through CopyFrom. Before that, a changed sort or filter property has its order or operator reset
 * to a default, and the reset value is pushed back to the view. CancelRefine hands control to the
 * loader's own restore of its saved settings.
 */
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class RefinePresenter : PresenterBase, IRefinePresenter
    {
        public RefinePresenter(string contextId) : base(contextId)
        {
        }

        /// <summary>
        /// Resolved through ObservationApiContext on every access, so the presenter keeps no loader
        /// of its own, and every change lands on the loader shared through the context.
        /// </summary>
        private ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

        /// <summary>
        /// True if at least one list-view sheet item is a subitem, and false for an empty list.
        /// </summary>
        public bool IsRefineSubitemPropertiesEnabled => SheetItemLoader.ListViewSheetItems.Any(x => x.Item.IsSubitem);

        /// <summary>
        /// The loader's reason message is discarded here. SetObservationItemRefinement is where
        /// that message is shown.
        /// </summary>
        public bool IsSubitemRefinementAllowed => SheetItemLoader.IsItemRefinementAllowed(ItemRefinement.Subitems, out _);

        public ItemRefinement CurrentItemRefinement => SheetItemLoader.ItemRefinement;

        public void CancelRefine()
        {
            SheetItemLoader.RestoreSheetRefinementSettings();
        }

        /// <summary>
        /// The default order is applied and sent to the view first. The options are then copied
        /// into the loader's existing instance rather than replacing it. A view type other than
        /// Items or Subitems leaves the loader unchanged.
        /// </summary>
        public void SetSortOptions(IRefineSortView view, SheetRefinementSortOptions options)
        {
            switch (view.ViewType)
            {
                case ObservationSortViewType.Items:
                    CheckSortOptions(view, SheetItemLoader.ItemSortOptions, options);

                    if (!(options is SheetRefinementItemSortOptions itemSortOptions))
                    {
                        throw new System.ApplicationException("ItemSortOptions have to be of type SheetRefinementItemSortOptions");
                    }
                    SheetItemLoader.ItemSortOptions.CopyFrom(itemSortOptions);
                    break;
                case ObservationSortViewType.Subitems:
                    CheckSortOptions(view, SheetItemLoader.SubitemSortOptions, options);

                    if (!(options is SheetRefinementSubitemSortOptions subitemSortOptions))
                    {
                        throw new System.ApplicationException("SubitemSortOptions have to be of type SheetRefinementSubitemSortOptions");
                    }
                    SheetItemLoader.SubitemSortOptions.CopyFrom(subitemSortOptions);
                    break;
            }
        }

        /// <summary>
        /// The else branch serves every view type other than Items, so both subitem and any other
        /// sort views get the subitem properties and options.
        /// </summary>
        public void OnResumeSortView(IRefineSortView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Sort);
            if (view.ViewType == ObservationSortViewType.Items)
            {
                view.SetSortableProperties(SheetItemLoader.RefinableItemProperties);
                view.SetCurrentSortOptions(SheetItemLoader.ItemSortOptions);
            }
            else
            {
                view.SetSortableProperties(SheetItemLoader.RefinableSubitemProperties);
                view.SetCurrentSortOptions(SheetItemLoader.SubitemSortOptions);
            }
        }

        /// <summary>
        /// Reacts only when the sort property differs. Switching from property A to B sets
        /// SortOrder to Asc, and clearing it to null sets None. Keeping the same property preserves
        /// the order the user picked.
        /// </summary>
        private void CheckSortOptions(IRefineSortView view, SheetRefinementSortOptions oldOptions, SheetRefinementSortOptions newOptions)
        {
            if (oldOptions.SortPropertyId == newOptions.SortPropertyId)
            {
                return;
            }

            newOptions.SortOrder = newOptions.SortPropertyId == null ? SortOrder.None : SortOrder.Asc;
            view.SetCurrentSortOptions(newOptions);
        }

        public void OnResumeFilterView(IRefineFilterView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.FilterPropertyValue);
            // Passes whether subitem refinement is allowed so the view can reflect which
            // refinement choices are permitted.
            view.SetCurrentItemRefinement(SheetItemLoader.ItemRefinement, IsSubitemRefinementAllowed);
            view.SetFilterableProperties(view.ViewType == ObservationSortViewType.Items
                ? SheetItemLoader.RefinableItemProperties
                : SheetItemLoader.RefinableSubitemProperties);
            view.SetCurrentFilterOptions(SheetItemLoader.RefinementFilterOptions);
        }

        public void SetFilterOptions(IRefineFilterView view, RefinementFilterOptions options)
        {
            CheckFilterOptions(view, SheetItemLoader.RefinementFilterOptions, options);
            SheetItemLoader.RefinementFilterOptions.CopyFrom(options);
        }

        /// <summary>
        /// On acceptance, OnResumeFilterView is re-run so the view refreshes its refinement, its
        /// properties and its filter options. On refusal, the loader's message is shown and the
        /// view is reset to the loader's unchanged refinement, so the rejected choice does not stay
        /// selected.
        /// </summary>
        public void SetObservationItemRefinement(IRefineFilterView view, ItemRefinement itemRefinement)
        {
            if (SheetItemLoader.IsItemRefinementAllowed(itemRefinement, out var messageIfNotAllowed))
            {
                SheetItemLoader.ItemRefinement = itemRefinement;
                OnResumeFilterView(view);
            }
            else
            {
                view.ShowToastMessage(messageIfNotAllowed);
                view.SetCurrentItemRefinement(SheetItemLoader.ItemRefinement, IsSubitemRefinementAllowed);
            }
        }

        private void CheckFilterOptions(IRefineFilterView view, RefinementFilterOptions oldOptions, RefinementFilterOptions newOptions)
        {
            // Unlike the sort check, a null property always counts as changed. Even when both the
            // old and new property are null, the operator is forced to None and the view is
            // refreshed. A newly chosen property starts with Contains.
            if (oldOptions.FilterPropertyId == newOptions.FilterPropertyId && newOptions.FilterPropertyId != null)
            {
                return;
            }

            newOptions.FilterOperator = newOptions.FilterPropertyId == null ? RefineFilterOperator.None : RefineFilterOperator.Contains;
            view.SetCurrentFilterOptions(newOptions);
        }
    }
}
