/*
 * Declares the main observation presenter, extending the shared observation and Bluetooth
 * contracts. It serves three views through their own lifecycle calls: the observation view and the
 * items view have create, resume, pause and destroy, and the properties view has resume and pause.
 * Items are reached by next and previous, by click, by barcode match or by search term, and
 * properties are reached through a ListViewPropertyItem.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using System.Reactive.Subjects;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IObservationPresenter : IObservationPresenterBase, IBluetoothPresenter
    {
        void OnCreateObservationView(IObservationView view);

        void OnResumeObservationView(IObservationView view);

        void OnPauseObservationView(IObservationView view);

        void OnDestroyObservationView(IObservationView view);

        void OnObservationViewReturnedFromOverview(IRefinableView view);

        void OnCreateObservationItemsView(IObservationItemsView view);

        void OnResumeObservationItemsView(IObservationItemsView view);

        void OnPauseObservationItemsView(IObservationItemsView view);

        void OnDestroyObservationItemsView(IObservationItemsView view);

        void OnResumeObservationPropertiesView(IObservationPropertiesView view);

        void OnPauseObservationPropertiesView(IObservationPropertiesView view);

        void PreJumpToBarcodeMatch(IObservationItemsView view);

        void NavigateToNextObservationItem();

        void NavigateToPreviousObservationItem();

        void OnAfterListViewSheetItemsSet(IObservationItemsView view);

        void NavigateToGridOverview(IObservationView view);

        bool OnLeave();

        /// <summary>
        /// The optional save flag defaults to true when callers omit it.
        /// </summary>
        void NavigateToItem(IObservationView view, ListViewSheetItem listViewSheetItem, bool save = true);

        /// <summary>
        /// SheetItems holds v_SheetItem rows while Items holds Item models, and both are exposed as
        /// List instances that callers can modify.
        /// </summary>
        List<v_SheetItem> SheetItems { get; }

        List<Item> Items { get; }

        /// <summary>
        /// A BehaviorSubject keeps its latest value, so a subscriber that arrives late still
        /// receives the current readiness state at once.
        /// </summary>
        BehaviorSubject<bool> OnItemsReady { get; }

        string GetSubtitleText(IObservationItemsView view, Item selectedItem);

        void JumpToNextMatch(IObservationItemsView view, string searchTerm);

        void UpdateListViewPropertyItem(IObservationPropertiesView view, string propertyId);
        SheetPropertyView[] Properties { get; }

        void RefreshPropertyListItem(string propertyId);

        void NavigateToProperty(ListViewPropertyItem listViewPropertyItem);

        void OnResignActivation();

        void OnListViewSheetItemClick(IObservationItemsView view, ListViewSheetItem item);

        void OnAfterReloadListViewSheetItems(IObservationItemsView view);

        bool CanLeaveObservationView();

        /// <summary>
        /// Takes both a sheet id and an item id, unlike IDeepSearchPresenter.GetSheetItem, which
        /// takes only a sheet id.
        /// </summary>
        v_SheetItem GetSheetItem(string sheetId, string itemId);

        bool AutoFocusOnFirstProperty { get; }
    }
}
