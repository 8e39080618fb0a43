/*
 * Presents a context-information screen: rows of context-information items shown against sheet
 * properties, plus the current observation item's own values. Headers, items and values are read
 * from the database through a fresh context per call. The current item's values are read and
 * written through the shared SheetItemLoader held by ObservationApiContext. A view is attached on
 * create or resume and detached on destroy, and most base-class callbacks just forward to the
 * attached view when one exists. Navigation always persists pending values before changing the
 * loader's selection, then reloads values and rows for the new item.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

#endregion

namespace NORVEVIA.ObservationApi.Client.Core.Presenters;

public class ContextInformationPresenter : ObservationPresenterBase, IContextInformationPresenter
{
    /// <summary>
    /// Read from the loader's selected sheet item on every access, so it follows whatever
    /// navigation last selected.
    /// </summary>
    public string ContextInformationId => SheetItemLoader.SelectedListViewSheetItem.SheetItem.ContextInformationId;

    /// <summary>
    /// Not cached: each access goes back to ObservationApiContext, so a loader created by
    /// CreateSheetItemLoaderIfNotExists is picked up immediately.
    /// </summary>
    protected ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

    public IContextInformationView ContextInformationView { get; set; }

    public ContextInformationPresenter(string contextId) : base(contextId)
    {
    }

    /// <summary>
    /// Editable refined properties first, then the remaining context-information headers; see
    /// GetAllContextInformationPropertyIds for the ordering.
    /// </summary>
    public string[] PropertyIds => GetAllContextInformationPropertyIds(ContextInformationId);

    /// <summary>
    /// Recomputed on every access, which queries the database for headers each time.
    /// </summary>
    public SheetPropertyView[]Headers => GetContextInformationProperties(ContextInformationId);

    public void GetPropertiesAndValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
    {
        // Keeps only headers the view asks for, in the order GetContextInformationProperties
        // produces, not the order of view.PropertyIds.
        var headersForView =
            GetContextInformationProperties(ContextInformationId)
                .Where(c => view.PropertyIds.Contains(c.PropertyId)).ToList();

        var values = GetValuesForHeadersForView(headersForView);
        view.SetProperties(headersForView, values);
    }

    /// <summary>
    /// Builds one row per context-information item of the current context id, in database order;
    /// the rows carry empty value lists that GetContextInformationItemValues later clears and
    /// fills.
    /// </summary>
    private List<ObservationOverviewItem> GetValuesForHeadersForView(List<SheetPropertyView> headersForView)
    {
        var result = new List<ObservationOverviewItem>();
        var listViewSheetItems = GetContextInformationItems(ContextInformationId);

        foreach (var listViewSheetItem in listViewSheetItems)
        {
            var observationoverviewitem = CreateContextInformationItem(listViewSheetItem, headersForView);
            result.Add(observationoverviewitem);
        }

        return result;
    }

    /// <summary>
    /// First throws InvalidOperationException if no loader item has CurrentItemId. Setting
    /// IsContextInfoCurrentItem makes GetContextInformationItemValues take its values from the
    /// loader instead of the database.
    /// </summary>
    public ObservationOverviewItem GetCurrentItem()
    {
        var item = SheetItemLoader.Items.First(i => i.ItemId == CurrentItemId);
        var itemPropertyValues = GetItemPropertyValues(CurrentItemId);

        var result = new ObservationOverviewItem
        {
            ItemId = item.ItemId,
            IsParentItem = item.IsParentItem,
            IsSubitem = item.IsSubitem,
            IsContextInfoCurrentItem = true,
            ObservationOverviewValues = itemPropertyValues.Select(c => new ObservationOverviewValue
            {
                ItemId = item.ItemId,
                PropertyId = c.Value.PropertyId,
                PropertyValueDisplayName = c.Value.ValueContainer.ToValueString()
            }).ToList()
        };

        return result;
    }

    /// <summary>
    /// Only the list capacity depends on headersForView; a null header list just gives a
    /// default-sized empty list.
    /// </summary>
    private ObservationOverviewItem CreateContextInformationItem(ContextInformationItem listViewSheetItem,
        List<SheetPropertyView> headersForView)
    {
        var observationoverviewitem = new ObservationOverviewItem
        {
            ItemId = listViewSheetItem.ContextInformationItemId,
            IsParentItem = true,
            IsSubitem = false,
            ObservationOverviewValues = headersForView == null
                ? new List<ObservationOverviewValue>()
                : new List<ObservationOverviewValue>(headersForView.Count)
        };
        return observationoverviewitem;
    }
    
    /// <summary>
    /// Order matters: the loader must exist before ClearCache is called on it, and the view is
    /// stored before SetItems fills it with rows.
    /// </summary>
    public void OnCreateContextInformationView(IContextInformationView view)
    {
        ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.ObserveGrid);
        ObservationApiContext.CreateSheetItemLoaderIfNotExists();
        SheetItemLoader.ClearCache();
        ContextInformationView = view;
        SetItems(view);
    }

    /// <summary>
    /// Unlike create, resume neither clears the loader cache nor reloads rows; it only makes sure a
    /// loader exists and re-attaches the view.
    /// </summary>
    public void OnResumeContextInformationView(IContextInformationView view)
    {
        Log.Debug(m =>
        {
            m("OnResumeContextInformationView");
        });
        ObservationApiContext.CreateSheetItemLoaderIfNotExists();
        ContextInformationView = view;
    }

    /// <summary>
    /// The success flag from TryGetItemPropertyValues is ignored; callers get whatever the loader
    /// wrote to the out value.
    /// </summary>
    public IDictionary<string, MutableValueContainer> GetItemPropertyValues(string itemId)
    {
        SheetItemLoader.TryGetItemPropertyValues(itemId, out var result);
        return result;
    }

    public void RefreshValuesForObservationOverviewValuesView(IObservationOverviewValuesView view)
    {
        var headersForView = GetContextInformationProperties(ContextInformationId)
            .Where(c => view.PropertyIds.Contains(c.PropertyId)).ToList();

        var listViewSheetItem = GetValuesForHeadersForView(headersForView);
        // Same header filtering as GetPropertiesAndValuesForObservationOverviewValuesView, but the
        // rows go to RefreshValuesForView with null as the second argument.
        view.RefreshValuesForView(listViewSheetItem, null);
    }

    /// <summary>
    /// Resolves the property's group id relative to the group id of the loader's current sheet.
    /// </summary>
    public string GetPropertyPropertyValueGroupId(string propertyId)
    {
        var propertyValueGroupId = SheetItemLoader.Sheet.PropertyValueGroupId;
        var propertyPropertyValueGroupId =
            SheetItemLoader.GetPropertyPropertyValueGroupId(propertyId, propertyValueGroupId);
        return propertyPropertyValueGroupId;
    }

    /// <summary>
    /// Each call opens and disposes its own database context; the List it returns is built before
    /// that context is disposed.
    /// </summary>
    public List<Header> GetContextInformationHeaders(string contextInformationId)
    {
        using (var c = ObservationApiContext.DbContextFactory.Create())
        {
            return c.GetContextInformationHeaders(contextInformationId);
        }
    }

    public List<ContextInformationItem> GetContextInformationItems(string contextInformationId)
    {
        using (var c = ObservationApiContext.DbContextFactory.Create())
        {
            return c.GetContextInformationItems(contextInformationId);
        }
    }

    /// <summary>
    /// Example: refined properties [A, B, C] with B read-only for the selected item, and headers X
    /// "Zeta", A "Alpha", Y "Beta". Editable ids are [A, C], headers sorted by name give [A, Y, X],
    /// and the leftovers are [Y, X], so the result is [A, C, Y, X]. Read-only depends on whether
    /// the selected item is a parent; see IsReadOnly.
    /// </summary>
    public string[] GetAllContextInformationPropertyIds(string contextInformationId)
    {
        var contextInformationHeaderIds = GetContextInformationHeaders(contextInformationId)
            .OrderBy(c => c.Name)
            .Select(c => c.HeaderId)
            .ToArray();

        var propertyIds = SheetItemLoader.RefinedProperties
            .Where(p => !IsReadOnly(p))
            .Select(r => r.PropertyId)
            .ToArray();

        var remainingContextInformationHeaderIds = contextInformationHeaderIds
            .Where(c => !propertyIds.Contains(c))
            .ToArray();

        return propertyIds
            .Concat(remainingContextInformationHeaderIds)
            .ToArray();
    }

    /// <summary>
    /// Unlike GetAllContextInformationPropertyIds, read-only refined properties stay in, but only
    /// those that are also headers. Example: refined [A, B, C], headers A "Alpha" and D "Delta"
    /// give the leftovers [D] and the filtered ids [A], so the result is [A, D].
    /// </summary>
    public string[] GetContextInformationPropertyIds(string contextInformationId)
    {
        var contextInformationHeaderIds = GetContextInformationHeaders(contextInformationId)
            .OrderBy(c => c.Name)
            .Select(c => c.HeaderId)
            .ToArray();

        var propertyIds = SheetItemLoader.RefinedProperties
            .Select(r => r.PropertyId)
            .ToArray();

        var remainingContextInformationHeaderIds = contextInformationHeaderIds
            .Where(c => !propertyIds.Contains(c))
            .ToArray();

        propertyIds = propertyIds
            .Where(c => contextInformationHeaderIds.Contains(c))
            .ToArray();

        return propertyIds
            .Concat(remainingContextInformationHeaderIds)
            .ToArray();
    }

    /// <summary>
    /// Returns every refined property in loader order, then headers that match no refined property
    /// id, sorted by name.
    /// </summary>
    public SheetPropertyView[] GetContextInformationProperties(string contextInformationId)
    {
        var propertyIds = SheetItemLoader.RefinedProperties
            .ToArray();

        var headers = GetContextInformationHeaders(contextInformationId);
        
        // The refined property ids are projected again for each header.
        var headerProperties = headers
            .Where(c => !SheetItemLoader.RefinedProperties.Select(p=>p.PropertyId).Contains(c.HeaderId))
            .Select(c => new SheetPropertyView { PropertyId = c.HeaderId, Name = c.Name })
            .OrderBy(c => c.Name)
            .ToArray();

        return propertyIds.Concat(headerProperties).ToArray();
    }

    public List<ContextInformationValue> GetContextInformationValues(string contextInformationItemId)
    {
        using (var c = ObservationApiContext.DbContextFactory.Create())
        {
            return c.GetContextInformationValues(contextInformationItemId);
        }
    }

    public ObservationOverviewItem GetContextInformationItemValues(IEnumerable<SheetPropertyView> headers,
        ObservationOverviewItem item)
    {
        // The current observation item is backed by the loader, not by context-information rows in
        // the database.
        if (item.IsContextInfoCurrentItem)
        {
            return SheetItemLoader.GetObservationOverviewItemValues(headers, item);
        }

        var itemId = item.ItemId;
        var contextInformationValues = GetContextInformationValues(itemId);
        item.ObservationOverviewValues.Clear();
        var headersArray = headers.ToArray();

        // Scans from the end for the first non-item header whose predecessor is an item or subitem
        // property, and marks that predecessor. For flags [item, item, sub, none, none], i=4 fails
        // because its predecessor is none, and i=3 succeeds, so index 2 is marked. Fewer than two
        // headers, or no such boundary, leaves it null and nothing gets marked.
        string lastItemPropertyId = null;
        for (var i = headersArray.Length - 1; i >= 1; i--)
        {
            var header = headersArray[i];
            var prevHeader = headersArray[i - 1];
            if (!header.IsItemProperty && !header.IsSubitemProperty)
            {
                if (prevHeader.IsSubitemProperty || prevHeader.IsItemProperty)
                {
                    lastItemPropertyId = prevHeader.PropertyId;
                    break;
                }
            }
        }

        // Each header yields exactly one value, and a missing database value becomes an empty
        // string. AllowEdit calls GetContextInformationPropertyIds once per header, and each call
        // opens a database context. Every row is flagged read-only whatever AllowEdit says.
        foreach (var sheetPropertyView in headersArray)
        {
            var propertyId = sheetPropertyView.PropertyId;
            item.ObservationOverviewValues.Add(new ObservationOverviewValue
            {
                PropertyId = propertyId,
                ItemId = itemId,
                AllowEdit = GetContextInformationPropertyIds(ContextInformationId).Contains(propertyId),
                IsLastItemProperty = propertyId == lastItemPropertyId,
                IsReadOnlyProperty = true,
                PropertyValueDisplayName = contextInformationValues
                    .FirstOrDefault(v => v.HeaderId == propertyId && v.ContextInformationItemId == itemId)
                    ?.GetDisplayValue() ?? string.Empty,
                HasPhoto = false
            });
        }

        return item;
    }

    private void SetItems(IContextInformationView view)
    {
        // Rows are re-read from the database and ordered by Sequence each time.
        var items = GetContextInformationItems(ContextInformationId).OrderBy(c => c.Sequence).ToList();
        view.SetItems(items);
    }

    /// <summary>
    /// Example: display name "Pump" with barcode "123" gives the title "Pump (123)"; with an empty
    /// or null barcode the name is used alone.
    /// </summary>
    public (string Title, string Description) ItemNavigationDisplayTexts
    {
        get
        {
            var item = SelectedListViewSheetItem.Item;
            var title = item.DisplayName;
            if (!string.IsNullOrEmpty(item.Barcode))
            {
                title += $" ({item.Barcode})";
            }

            return (title, item.Description);
        }
    }

    public bool TryGetPropertyValue(string propertyId, out MutableValueContainer mutableValueContainer)
    {
        // Reads the value for CurrentItemId, which comes from the base presenter.
        return SheetItemLoader.TryGetPropertyValue(CurrentItemId, propertyId, out mutableValueContainer);
    }

    public void SaveItemPropertyValues()
    {
        SheetItemLoader.PersistPropertyValues();
    }

    /// <summary>
    /// Parent items are checked against IsReadOnlyItems and all others against IsReadOnlySubitems;
    /// a null flag counts as editable.
    /// </summary>
    public bool IsReadOnly(SheetPropertyView property)
    {
        var isParentItem = SelectedListViewSheetItem.Item.IsParentItem;
        if (isParentItem)
        {
            if (property.IsReadOnlyItems is null)
                return false;
            return property.IsReadOnlyItems is true;
        }

        if (property.IsReadOnlySubitems is null)
            return false;

        return property.IsReadOnlySubitems is true;
    }

    public void NavigateToNextObservationItem()
    {
        // Does nothing when the refined list is empty; otherwise the loader decides which item
        // comes next.
        if (SheetItemLoader.RefinedListViewSheetItems.Any())
        {
            var listViewSheetItem = SheetItemLoader.GetNextItemListViewSheetItem();
            NavigateToItem(ContextInformationView, listViewSheetItem);
        }
    }

    public void NavigateToPreviousObservationItem()
    {
        if (SheetItemLoader.RefinedListViewSheetItems.Any())
        {
            var listViewSheetItem = SheetItemLoader.GetPreviousItemListViewSheetItem();
            NavigateToItem(ContextInformationView, listViewSheetItem);
        }
    }

    /// <summary>
    /// Pending values are persisted before the selection changes so they are written for the item
    /// being left. Values for the new item are then loaded for the view's user, and the rows are
    /// reloaded before the view is notified and refreshed.
    /// </summary>
    public void NavigateToItem(IContextInformationView view, ListViewSheetItem listViewSheetItem)
    {
        if (listViewSheetItem == null)
            throw new ArgumentNullException("listViewSheetItem");
        if (view == null)
            throw new ArgumentNullException(nameof(view));
        if (SheetItemLoader == null)
            throw new NullReferenceException("SheetItemLoader is null");

        SheetItemLoader.PersistPropertyValues();
        SheetItemLoader.SelectedListViewSheetItem = listViewSheetItem;
        SheetItemLoader.LoadItemPropertyValuesForCurrentItem(view.UserId);
        SetItems(view);
        view.SelectedListViewSheetItemChanged(listViewSheetItem);
        view.RefreshContextInformation();
    }

    /// <summary>
    /// Once this is cleared, every null-conditional forward below becomes a no-op.
    /// </summary>
    public void OnDestroyContextInformationView(IContextInformationView view)
    {
        ContextInformationView = null;
    }

    public override void OnPropertyValueScanned(string scannedValue)
    {
        ContextInformationView?.OnPropertyValueScanned(scannedValue);
    }

    /// <summary>
    /// Scan results are dropped without feedback when no view is attached. An empty match list
    /// shows a not-found dialog that includes the translated items label.
    /// </summary>
    protected override void JumpToBarcodeMatchImpl(JumpToBarcodeMatchResult matchResult)
    {
        var view = ContextInformationView;
        if (view == null)
            return;

        if (!matchResult.Items.Any())
        {
            view.ShowItemNotFoundDialog("Scan barcode",
                $"No {Translator.Translate(TranslatorConstants.Items, TranslationOutputStyle.Default)} found with barcode '{matchResult.Barcode}'",
                "OK");

            return;
        }

        NavigateToBarcodeResult(view, matchResult);
    }

    /// <summary>
    /// A single match navigates straight to it, and several matches let the user pick. The dialog
    /// goes through ContextInformationView, which is the view JumpToBarcodeMatchImpl passes in.
    /// </summary>
    private void NavigateToBarcodeResult(IContextInformationView view, JumpToBarcodeMatchResult result)
    {
        if (result.Items.Count == 1)
        {
            NavigateToContextInformationViewItem(view, result.Items[0]);
            return;
        }

        ContextInformationView.ShowItemSelectionDialog(result.Items, result.Barcode);
    }

    /// <summary>
    /// Like NavigateToItem, but it scrolls the view to the item's index in the refined list and
    /// skips RefreshContextInformation. IndexOf gives -1 if the item is not in that list.
    /// </summary>
    public void NavigateToContextInformationViewItem(IContextInformationView view, ListViewSheetItem item)
    {
        SheetItemLoader.PersistPropertyValues();
        SheetItemLoader.SelectedListViewSheetItem = item;
        SheetItemLoader.LoadItemPropertyValuesForCurrentItem(view.UserId);
        var index = SheetItemLoader.RefinedListViewSheetItems.IndexOf(item);
        view.JumpToItem(index);
        SetItems(view);
        view.SelectedListViewSheetItemChanged(item);
    }

    /// <summary>
    /// The dialog is closed even when no view is attached and nothing was navigated.
    /// </summary>
    protected override void HandleSelectedItemFromDialogImpl(IItemSelectionDialog dialog, ListViewSheetItem item)
    {
        if (ContextInformationView != null)
        {
            NavigateToContextInformationViewItem(ContextInformationView, item);
        }

        dialog.CloseDialog();
    }

    /// <summary>
    /// The attached view, or null when none is attached.
    /// </summary>
    public override IHasBluetoothDeviceSelectorOptionView ActiveBluetoothView => ContextInformationView;

    protected override void OnBluetoothDeviceConnectedImpl(ObservationBluetoothDevice device)
    {
        ContextInformationView?.OnBluetoothDeviceConnected(device);
    }

    protected override void ShowBluetoothErrorMessage(string message, string actionText, Action buttonAction)
    {
        ContextInformationView?.ShowBluetoothErrorMessage(message, actionText, buttonAction);
    }

    protected override void OnBluetoothDeviceDisconnectedImpl()
    {
        ContextInformationView?.OnBluetoothDeviceDisconnected();
    }

    protected override void RefreshViewsAfterPhotosChangedImpl()
    {
        ContextInformationView?.RefreshViewsAfterPhotosChangedWhenDialogIsVisisble();
    }

    protected override void ShowFullScreenImageImpl(string photoId, string photoPath, bool deleteAllowed)
    {
        ContextInformationView?.ShowFullScreenImage(photoId, photoPath, deleteAllowed);
    }

    /// <summary>
    /// The overrides from here to the end have no effect on this screen, apart from
    /// HideKeyboardImpl reporting false.
    /// </summary>
    public override void UpdateSheetDisplayNameAndDescriptionImpl()
    {
    }

    protected override bool HideKeyboardImpl()
    {
        return false;
    }

    public override void OnEditSheetClickedImpl()
    {
    }

    protected override void UpdateRefineButtonText()
    {
    }

    /// <summary>
    /// Add, update and delete results from the loader cause no view update here.
    /// </summary>
    protected override void AfterItemUpdatedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
    {
    }

    protected override void AfterItemAddedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult result)
    {
    }

    protected override void AfterItemDeletedImpl(ObservationSheetItemsLoader.ListViewSheetItemActionResult deleteResult)
    {
    }

    protected override void ShowCorrectPropertiesForSelectedItem()
    {
    }

    protected override void ShowCurrentItemValueErrorsMessageToUser(string title, string message)
    {
    }
}
