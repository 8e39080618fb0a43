/*
 * Declares what refinement needs from a view: a sorting dialog, the refine dialog, button states,
 * and the hand-back of refined items with the selected index.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// Interface for the ObservationOverviewView and the ObservationView.
    /// </summary>
    public interface IRefinableView
    {
        ISortingItemsDialog ShowSortingItemsDialog();
        void OpenRefineDialog();
        void ShowMessageToUser(string title, string message, Action positiveButtonAction);
        void OnRefineItemsFinished(List<ListViewSheetItem> sortedListViewSheetItems, int selectedItemIndex, bool propertiesHaveBeenRefreshed, Action afterRefineAction);
        void SetRefineButtonActive(bool isActive);
        void SetFilterButtonActive(bool isActive);
        void OnSelectedPropertiesHaveChanged();

        /// <summary>
        /// Takes a setup action, a function that produces a result, and an action that consumes
        /// that same result type.
        /// </summary>
        void RunInBackground<TResult>(System.Action preExecute, System.Func<TResult> backgroundTask, System.Action<TResult> postExecute);

        void SetPropertyRefinementButtonActive(bool isActive);
    }
}
