namespace NORVEVIA.ObservationApi.Client.Core
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reactive.Subjects;
    using System.Threading;
    using System.Threading.Tasks;

    using NORVEVIA.ObservationApi.Client.Core.Database;
    using NORVEVIA.ObservationApi.Client.Core.Interfaces;
    using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
    using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
    using NORVEVIA.ObservationApi.Client.Core.Logging;
    using NORVEVIA.ObservationApi.Client.Core.Models;
    using NORVEVIA.ObservationApi.Client.Core.Models.View;
    using NORVEVIA.ObservationApi.Client.Core.Presenters;
    using NORVEVIA.ObservationApi.Client.Core.Refinement;
    using NORVEVIA.ObservationApi.Client.Core.Translations;
    using NORVEVIA.ObservationApi.Client.Core.Validators;

    using ReactiveUI;

    /// <summary>
    /// The observation sheet items loader.
    /// </summary>
    public class ObservationSheetItemsLoader : ReactiveObject
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created once from the context id in the constructor; the private Context property reads
        /// through it for every database factory, file system, translator and validator access.
        /// </summary>
        private readonly ObservationApiContextHolder _contextHolder;

        // sheet
        private Sheet _sheet;

        // trial
        private Trial _trial;

        // trial user
        private TrialUser _trialUser;

        // items
        private List<v_SheetItem> _sheetItems = new List<v_SheetItem>();

        // trial items
        private List<Item> _items = new List<Item>();

        // trial location items
        private List<SelectedLocationTrialItem> _filteredItems = new List<SelectedLocationTrialItem>();

        // properties
        private SheetPropertyView[] _properties = new SheetPropertyView[0];

        /// <summary>
        /// Backing field of SelectedListViewSheetItem; SelectedItemId, ClearCache and most per-item
        /// loaders key off this entry, and a null value means no item is selected.
        /// </summary>
        private ListViewSheetItem _selectedListViewSheetItem;

        /// <summary>
        /// Rebuilt by RefreshPropertiesList for the current selection; the setter only stores the
        /// array.
        /// </summary>
        private ListViewPropertyItem[] _listViewPropertyItems;

        /// <summary>
        /// Maps code table value ids to display names for every code table used by a codetablevalue
        /// property; filled by LoadCodeTableValueDisplayNames and read by
        /// GetPropertyValueDisplayName.
        /// </summary>
        private Dictionary<string, string> _codeTableValueIdDisplayNameMap;

        /// <summary>
        /// Unrefined list view entries, at the same index as the matching entries in _items and
        /// _sheetItems. LoadInitialSheetData sets it to null and InitializeItemsForSheet rebuilds
        /// it; until then ListViewSheetItems hands out an empty list.
        /// </summary>
        private List<ListViewSheetItem> _listViewSheetItems = new List<ListViewSheetItem>();

        /// <summary>
        /// Refined subset of the list view entries; UpdateRefinedSheetItems clears and refills this
        /// one instance in place, so a reference obtained through RefinedListViewSheetItems stays
        /// current.
        /// </summary>
        private readonly List<ListViewSheetItem> _refinedListViewSheetItems = new List<ListViewSheetItem>();

        /// <summary>
        /// Item id mapped to a dictionary from property id to value container. It is concurrent
        /// because LoadPropertyValuesAndPhotosForItems adds entries from a Task.Run thread while
        /// the caller's thread keeps reading it.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, MutableValueContainer>> _itemPropertyValueCache = new ConcurrentDictionary<string, IDictionary<string, MutableValueContainer>>();

        /// <summary>
        /// Item id mapped to a dictionary from property id to photo list; LoadPhotosForItem fills
        /// it, and GetPhotosForItemAndProperty reads only from here.
        /// </summary>
        private readonly IDictionary<string, IDictionary<string, List<Photo>>> _itemPropertyPhotosCache = new ConcurrentDictionary<string, IDictionary<string, List<Photo>>>();

        /// <summary>
        /// Properties flagged IsItemProperty, ordered by ItemSequence; the array includes hidden
        /// properties, and visibility is filtered later by RefinedItemProperties.
        /// </summary>
        private SheetPropertyView[] _refinableItemProperties;

        /// <summary>
        /// Properties flagged IsSubitemProperty, ordered by SubitemSequence; the same visibility
        /// rule applies through RefinedSubitemProperties.
        /// </summary>
        private SheetPropertyView[] _refinableSubitemProperties;

        /// <summary>
        /// Holds 0 or 1 and is switched only with Interlocked, so at most one background range load
        /// runs at a time.
        /// </summary>
        private int _isLoadingItemRange;

        /// <summary>
        /// Live refinement settings; they are assigned only in LoadInitialSheetData, so every
        /// property reading them needs that call to have run first.
        /// </summary>
        private SheetRefinementSettings _sheetRefinementSettings;

        /// <summary>
        /// Copy taken by PrepareOpenRefineDialog; it stays null until the first call, which
        /// RefinedPropertiesHaveChanged checks and the other readers of this field do not.
        /// </summary>
        private SheetRefinementSettings _previousSheetRefinementSettings;

        /// <summary>
        /// Stored at the end of LoadInitialSheetData and reused by ReloadSheet,
        /// InitializeItemsForSheet and the filter methods that take no user id.
        /// </summary>
        private string _userId;

        /// <summary>
        /// When true, RefinedProperties returns the overview properties and
        /// IsPropertyRefinementActive compares only the overview visibility list.
        /// </summary>
        public bool IsOverview { get; set; }

        public bool IsDialogOpened { get; set; }

        public List<v_SheetItem> SheetItems => _sheetItems;

        public List<SelectedLocationTrialItem> FilteredItems => _filteredItems;

        public ItemRefinement ItemRefinement
        {
            // The four properties below read and write straight through to
            // _sheetRefinementSettings, so a change is live at once but is stored only when
            // SaveSheetRefinementSettings runs.
            get => _sheetRefinementSettings.ItemRefinement;
            set => _sheetRefinementSettings.ItemRefinement = value;
        }

        public SheetRefinementItemSortOptions ItemSortOptions
        {
            get => _sheetRefinementSettings.ItemSortOptions;
            set => _sheetRefinementSettings.ItemSortOptions = value;
        }

        public SheetRefinementSubitemSortOptions SubitemSortOptions
        {
            get => _sheetRefinementSettings.SubitemSortOptions;
            set => _sheetRefinementSettings.SubitemSortOptions = value;
        }

        public RefinementFilterOptions RefinementFilterOptions
        {
            get => _sheetRefinementSettings.FilterOptions;
            set => _sheetRefinementSettings.FilterOptions = value;
        }

        public SheetRefinementSortOptions SortOptions
        {
            get
            {
                // Only the Subitems refinement uses the subitem sort options; Both and Default
                // both report the item sort options.
                if (ItemRefinement == ItemRefinement.Subitems)
                {
                    return SubitemSortOptions;
                }

                return ItemSortOptions;
            }
        }

        public List<Item> Items => _items;
        public Sheet Sheet => _sheet;
        public Trial Trial => _trial;

        public TrialUser TrialUser => _trialUser;

        /// <summary>
        /// Null when nothing is selected; LoadItemPropertyValuesForItem, LoadPhotosForItem and
        /// GetPhotosForItemAndProperty treat a null id as no item and return early.
        /// </summary>
        public string SelectedItemId => SelectedListViewSheetItem?.Item.ItemId;

        public ListViewSheetItem SelectedListViewSheetItem
        {
            get => _selectedListViewSheetItem;
            set {
                _selectedListViewSheetItem = value;
            }
        }

        public ListViewPropertyItem[] ListViewPropertyItems
        {
            get => _listViewPropertyItems;
            set => _listViewPropertyItems = value;
        }

        // Refinable properties as they are specified in the sheet and are not beeing refined further with regards to visibility.
        public SheetPropertyView[] RefinableItemProperties => _refinableItemProperties;

        public SheetPropertyView[] RefinableSubitemProperties => _refinableSubitemProperties;

        public Dictionary<string, string> CodeTableValueIdDisplayNameMap => _codeTableValueIdDisplayNameMap;

        /// <summary>
        /// While the backing list is null this returns a new empty list on each call, so anything
        /// added to that result is lost.
        /// </summary>
        public List<ListViewSheetItem> ListViewSheetItems => _listViewSheetItems ?? new List<ListViewSheetItem>(0);

        public List<ListViewSheetItem> RefinedListViewSheetItems => _refinedListViewSheetItems ?? new List<ListViewSheetItem>(0);

        public SheetPropertyView[] RefinedProperties
        {
            get
            {
                // The overview check comes first, then the selected item: a subitem gets the
                // subitem properties, while a parent item or no selection at all gets the item
                // properties.
                if (IsOverview)
                {
                    return RefinedOverviewProperties;
                }

                if (SelectedListViewSheetItem != null && !SelectedListViewSheetItem.Item.IsParentItem)
                {
                    return RefinedSubitemProperties;
                }
                else
                {
                    return RefinedItemProperties;
                }
            }
        }

        // Refinable properties as they are specified in the sheet and are now beeing refined with regards to visibility.
        public SheetPropertyView[] RefinedItemProperties
        {
            // Recomputed with LINQ on every access, so the result follows the current IsVisibleFor
            // flags set by ApplySheetRefinementSettings or by the refine dialog.
            get => RefinableItemProperties.Where(x => x.IsVisibleForItemRefinement).ToArray();
        }

        // Refinable properties as they are specified in the sheet and are now beeing refined with regards to visibility.
        public SheetPropertyView[] RefinedSubitemProperties
        {
            get => RefinableSubitemProperties.Where(x => x.IsVisibleForSubitemRefinement).ToArray();
        }

        public SheetPropertyView[] RefinedOverviewProperties
        {
            // Draws on every sheet property, not only the refinable item or subitem ones.
            get => Properties.Where(x => x.IsVisibleForOverviewRefinement).ToArray();
        }

        public bool IsRefinementActive
        {
            get
            {
                // check if any refinement settings are active
                var temp = CreateDefaultSheetRefinementSettings();
                // With Both or Default the current subitem sort is copied, so only the item sort
                // options can make the result true; with Subitems only the subitem sort can.
                if(_sheetRefinementSettings.ItemRefinement == ItemRefinement.Both || _sheetRefinementSettings.ItemRefinement == ItemRefinement.Default)
                {
                    temp.SubitemSortOptions = _sheetRefinementSettings.SubitemSortOptions;
                }
                if(_sheetRefinementSettings.ItemRefinement == ItemRefinement.Subitems)
                {
                    temp.ItemSortOptions = _sheetRefinementSettings.ItemSortOptions;
                }
                // Visible property ids, filter options and the refinement mode are all copied, so
                // changing them alone never makes this property true.
                temp.VisibleItemPropertyIds      = _sheetRefinementSettings.VisibleItemPropertyIds;
                temp.VisibleSubitemPropertyIds   = _sheetRefinementSettings.VisibleSubitemPropertyIds;
                temp.VisibleOverviewPropertyIds  = _sheetRefinementSettings.VisibleOverviewPropertyIds;
                temp.FilterOptions               = _sheetRefinementSettings.FilterOptions;
                temp.ItemRefinement              = _sheetRefinementSettings.ItemRefinement;
                return !Equals(_sheetRefinementSettings, temp);
            }
        }

        public bool IsPropertyRefinementActive
        {
            get
            {
                // check if any refinement settings are active
                var temp = CreateDefaultSheetRefinementSettings();
                temp.ItemSortOptions = _sheetRefinementSettings.ItemSortOptions;
                temp.SubitemSortOptions = _sheetRefinementSettings.SubitemSortOptions;
                temp.ItemRefinement = _sheetRefinementSettings.ItemRefinement;
                temp.FilterOptions = _sheetRefinementSettings.FilterOptions;

                // when refining visible properties we will ignore the visible property ids that are not part of the refinement for the current item refinement
                if (IsOverview)
                {
                    temp.VisibleItemPropertyIds     = _sheetRefinementSettings.VisibleItemPropertyIds;
                    temp.VisibleSubitemPropertyIds  = _sheetRefinementSettings.VisibleSubitemPropertyIds;
                }
                else
                {
                    temp.VisibleOverviewPropertyIds = _sheetRefinementSettings.VisibleOverviewPropertyIds;
                }

                return !Equals(_sheetRefinementSettings, temp);
            }
        }

        private bool IsFilterRefinementActive
        {
            get
            {
                // check if any refinement settings are active
                var temp = CreateDefaultSheetRefinementSettings();
                temp.ItemSortOptions = _sheetRefinementSettings.ItemSortOptions;
                temp.SubitemSortOptions = _sheetRefinementSettings.SubitemSortOptions;
                temp.VisibleItemPropertyIds = _sheetRefinementSettings.VisibleItemPropertyIds;
                temp.VisibleSubitemPropertyIds = _sheetRefinementSettings.VisibleSubitemPropertyIds;
                temp.VisibleOverviewPropertyIds = _sheetRefinementSettings.VisibleOverviewPropertyIds;
                return !Equals(_sheetRefinementSettings, temp);
            }
        }

        public bool IsFilterActive
        {
            get
            {
                // Also true when any item is stored as selected for the location, even while all
                // refinement settings are at their defaults.
                return FilteredItems.Any() || IsFilterRefinementActive;
            }
        }

        /// <summary>
        /// Starts at false and receives true from LoadItemsImpl once the item query returns; a new
        /// subscriber gets the latest value at once.
        /// </summary>
        public BehaviorSubject<bool> OnItemsReady = new BehaviorSubject<bool>(false);

        public ObservationSheetItemsLoader(string contextId)
        {
            IsOverview = false;
            _contextHolder = new ObservationApiContextHolder(contextId);
        }

        /// <summary>
        /// The first loading step. Besides the sheet data it resets the item list view, the refined
        /// list and both caches, so InitializeItemsForSheet has to run afterwards before item
        /// methods are used.
        /// </summary>
        public void LoadInitialSheetData(DbContext ctx, string sheetId, string userId)
        {
            if (string.IsNullOrEmpty(sheetId))
            {
                throw new ArgumentException("sheet id is required");
            }

            // Throws ApplicationException when the sheet, its trial or the trial user entry is
            // missing.
            LoadSheetImpl(ctx, sheetId, userId);

            _properties = ctx.GetPropertiesForSheet(sheetId).ToArray();

            _refinableItemProperties = _properties.Where(x => x.IsItemProperty).OrderBy(x => x.ItemSequence).ToArray();
            _refinableSubitemProperties = _properties.Where(x => x.IsSubitemProperty).OrderBy(x => x.SubitemSequence).ToArray();

            // A sheet without any item-level property is rejected and logged; an empty subitem
            // property list is accepted.
            if (!_refinableItemProperties.Any())
            {
                var errorMessage = "no properties specified for sheet '" + (_sheet.DisplayName ?? _sheet.SheetId) + "' (id: '" + sheetId + "')";
                Log.Error(m => m(errorMessage));
                throw new ApplicationException(errorMessage);
            }

            // Must come after the refinable arrays are set, because the default settings take
            // their visible ids from those arrays.
            _sheetRefinementSettings = LoadSheetRefinementSettings(ctx);
            // Copies the visible id lists onto each property's IsVisibleFor flags, which the
            // Refined* properties filter on.
            ApplySheetRefinementSettings();

            // Needs _properties, since it scans them for codetablevalue properties.
            LoadCodeTableValueDisplayNames();

            // Cached values and photos belong to the previously loaded sheet, so both caches are
            // emptied.
            _itemPropertyValueCache.Clear();
            _itemPropertyPhotosCache.Clear();

            _listViewSheetItems = null;
            _refinedListViewSheetItems.Clear();

            // Assigned last, so when an earlier step throws, _userId keeps the previous value.
            _userId = userId;
        }

        private void LoadSheetImpl(DbContext ctx, string sheetId, string userId)
        {
            _sheet = ctx.Find<Sheet>(x => x.SheetId == sheetId);

            if (_sheet == null)
            {
                throw new ApplicationException("no sheet found with sheet id '" + sheetId + "'");
            }

            _trial = ctx.Find<Trial>(x => x.TrialId == _sheet.TrialId);

            if (_trial == null)
            {
                throw new ApplicationException("no trial found with trial id '" + _sheet.TrialId + "'");
            }

            // The trial user entry has to match the sheet's trial and the given user id.
            _trialUser = ctx.Find<TrialUser>(x => x.TrialId == _sheet.TrialId && x.UserId == userId);

            if (_trialUser == null)
            {
                throw new ApplicationException("no trial user info found for trial id '" + _sheet.TrialId + "', user id '" + userId + "'");
            }
        }

        /// <summary>
        /// Re-reads only the sheet, trial and trial user rows; properties, items, settings and
        /// caches stay as they are. It needs a sheet loaded earlier, since it reuses that sheet's
        /// id.
        /// </summary>
        public void ReloadSheet()
        {
            using (var ctx = Context.DbContextFactory.Create())
            {
                LoadSheetImpl(ctx, _sheet.SheetId, _userId);
            }
        }

        private void ApplySheetRefinementSettings()
        {
            // A property id missing from a list is marked hidden for that view mode, so an empty
            // list hides every property in that mode.
            foreach (var property in _properties)
            {
                // otherwise initialize visibility refinement properties with default visible values
                property.IsVisibleFor[PropertiesViewMode.Items] = _sheetRefinementSettings.VisibleItemPropertyIds.Contains(property.PropertyId);
                property.IsVisibleFor[PropertiesViewMode.Subitems] = _sheetRefinementSettings.VisibleSubitemPropertyIds.Contains(property.PropertyId);
                property.IsVisibleFor[PropertiesViewMode.Overview] = _sheetRefinementSettings.VisibleOverviewPropertyIds.Contains(property.PropertyId);
            }
        }

        private SheetRefinementSettings LoadSheetRefinementSettings(DbContext ctx)
        {
            // Settings are stored as a JSON string per trial and location; a null or empty string
            // falls back to the defaults.
            var refinementSettings = ctx.GetTrialLocationRefinementSettings(Sheet.TrialId, Sheet.LocationId);

            if (!String.IsNullOrEmpty(refinementSettings))
            {
                return JsonConverter.Deserialize<SheetRefinementSettings>(refinementSettings);
            }

            return CreateDefaultSheetRefinementSettings();
        }

        /// <summary>
        /// Defaults show every refinable item, subitem and overview property (ignoreVisibility is
        /// true), use Both refinement and default sorts, and set no filter; they depend on the
        /// property arrays already being loaded.
        /// </summary>
        private SheetRefinementSettings CreateDefaultSheetRefinementSettings()
        {
            return new SheetRefinementSettings {
                VisibleItemPropertyIds = GetCurrentVisibleItemPropertyIds(ignoreVisibility: true),
                VisibleSubitemPropertyIds = GetCurrentVisibleSubitemPropertyIds(ignoreVisibility: true),
                VisibleOverviewPropertyIds = GetCurrentVisibleOverviewPropertyIds(ignoreVisibility: true),
                ItemRefinement = ItemRefinement.Both,
                ItemSortOptions = CreateDefaultItemSortOptions(),
                SubitemSortOptions = CreateDefaultSubitemSortOptions(),
                FilterOptions = CreateDefaultFilterOptions()
            };
        }

        private RefinementFilterOptions CreateDefaultFilterOptions()
        {
            // No operator and no property id means no value filter is applied.
            return new RefinementFilterOptions
            {
                FilterOperator = RefineFilterOperator.None,
                FilterPropertyId = null
            };
        }

        private SheetRefinementItemSortOptions CreateDefaultItemSortOptions()
        {
            // Default sort order with no sort property, for parent items and for their subitems
            // alike.
            return new SheetRefinementItemSortOptions
            {
                SortOrder = SortOrder.Default,
                SortPropertyId = null,
                SubitemSortOrder = SubitemSortOrder.Default
            };
        }

        private SheetRefinementSubitemSortOptions CreateDefaultSubitemSortOptions()
        {
            return new SheetRefinementSubitemSortOptions
            {
                SortOrder = SortOrder.Default,
                SortPropertyId = null,
            };
        }


        /// <summary>
        /// Copies the visibility flags currently set on the properties back into the settings
        /// before serializing, so edits made directly on the properties are what gets stored.
        /// </summary>
        public void SaveSheetRefinementSettings()
        {
            using (var ctx = Context.DbContextFactory.Create())
            {
                _sheetRefinementSettings.VisibleItemPropertyIds = GetCurrentVisibleItemPropertyIds();
                _sheetRefinementSettings.VisibleSubitemPropertyIds = GetCurrentVisibleSubitemPropertyIds();
                _sheetRefinementSettings.VisibleOverviewPropertyIds = GetCurrentVisibleOverviewPropertyIds();

                // Overwrites the stored JSON for the sheet's trial and location, which is the
                // value LoadSheetRefinementSettings reads on the next load.
                ctx.UpdateTrialLocationRefinementSettings(Sheet.TrialId, Sheet.LocationId, JsonConverter.Serialize(_sheetRefinementSettings));
            }
        }

        /// <summary>
        /// A lookup in the value cache only; nothing is loaded, so it returns false for items whose
        /// values have not been fetched yet.
        /// </summary>
        public bool TryGetItemPropertyValues(string itemId, out IDictionary<string, MutableValueContainer> map)
        {
            return _itemPropertyValueCache.TryGetValue(itemId, out map);
        }

        public SheetPropertyView[] Properties => _properties;

        private void LoadCodeTableValueDisplayNames()
        {
            _codeTableValueIdDisplayNameMap = new Dictionary<string, string>();

            // Collects the distinct code table ids used by codetablevalue properties; ToArray runs
            // the constraint checks for all of them before any code table is read from the
            // database.
            foreach (var item in _properties.Where(p => p.PropertyTypeId == "codetablevalue")
                                            .Select(p =>  {
                                                                var constraints = p.Constraints as CodeTableValueConstraints;

                                                                // A codetablevalue property must carry
                                                                // CodeTableValueConstraints, otherwise loading the
                                                                // sheet fails.
                                                                if (constraints == null)
                                                                {
                                                                    throw new ApplicationException("Codetablevalue property without constaint");
                                                                }

                                                                return constraints.CodeTableId;
                                                            })
                                            .Distinct()
                                            .ToArray()
                                            .Select(GetCodeTableValues)
                                            .SelectMany(codeTablevalues => codeTablevalues))
            {
                // Dictionary.Add throws if the same code table value id turns up twice, for
                // example in two different code tables.
                _codeTableValueIdDisplayNameMap.Add(item.CodeTableValueId, item.DisplayName);
            }
        }

        /// <summary>
        /// Opens its own context for each call; values come back ordered by Sequence and then by
        /// DisplayName.
        /// </summary>
        public CodeTableValue[] GetCodeTableValues(string codeTableId)
        {
            using (var ctx = Context.DbContextFactory.Create())
            {
                return ctx.GetItems<CodeTableValue>(x => x.CodeTableId == codeTableId).OrderBy(x => x.Sequence).ThenBy(x => x.DisplayName).ToArray();
            }
        }

        public int GetSheetItemCountWithRefinement(ItemRefinement refinementOption)
        {
            // Counts the ids GetItemIdsForRefinementOption returns, so the location filter applies
            // here too.
            return GetItemIdsForRefinementOption(refinementOption).Count;
        }

        private void LoadItemsImpl(DbContext ctx, string sheetId)
        {
            try
            {
                // The log lambda reads _items.Count when the timed block ends, so it reports the
                // count of the newly loaded list.
                using (LogUtils.TimedDebugLog(Log, ms => $"Finished loading items in {ms} ms. (count: {_items.Count})"))
                {
                    _items = ctx.GetItemsForSheet(sheetId).ToList();
                    // OnItemsReady is signalled here, before the description clearing below runs.
                    OnItemsReady.OnNext(true);
                }

                // if the observing user is not the owner of the trial and may not see the item details set the description of all items to null
                if (_trialUser.HideItemDetails)
                {
                    foreach (var item in _items)
                    {
                        item.Description = null;
                    }
                }
            }
            catch(OutOfMemoryException e)
            {
                // On OutOfMemoryException the field is set to null before the exception is
                // rethrown, so a partially built list is not kept.
                _items = null;
                Log.Error(m => m("[LoadItemsImpl] OutOfMemoryException while loading the items"), e);
                throw;
            }
        }

        private void LoadSheetItemsImpl(DbContext ctx, string sheetId)
        {
            try
            {
                using (LogUtils.TimedDebugLog(Log, ms => $"Finished loading sheet items in {ms} ms. (count: {_sheetItems.Count})"))
                {
                    // This list has to match _items in length and order, because
                    // InitializeListViewSheetItems pairs the two lists by index.
                    _sheetItems = ctx.GetSheetItemsForSheet(sheetId).ToList();
                }
            }
            catch (OutOfMemoryException e)
            {
                _sheetItems = null;
                Log.Error(m => m("[LoadSheetItemsImpl] OutOfMemoryException while loading the sheet items"), e);
                throw;
            }
        }

        private void LoadFilteredItemsForSheet(DbContext ctx, string trialId, string locationId, string userId)
        {
            try
            {
                // With no location every item counts as unfiltered, because IsItemInFilteredItems
                // treats an empty list as pass-all.
                if (String.IsNullOrEmpty(locationId))
                {
                    // Default value (if no items are found), that is no location is selected. 
                    _filteredItems = new List<SelectedLocationTrialItem>();
                }
                else
                {
                    using (LogUtils.TimedDebugLog(Log, ms => $"Finished loading filtered items in {ms} ms. (count: {_items.Count})"))
                    {
                        // Loads the items the user has stored as selected for this trial and
                        // location.
                        _filteredItems = ctx.GetSelectedItems(trialId, locationId, userId).ToList();
                    }
                }
            }
            catch(OutOfMemoryException e)
            {
                _filteredItems = null;
                Log.Error(m => m("[LoadFilteredItemsForSheet] OutOfMemoryException while loading the filtered items"), e);
                throw;
            }
        }

        /// <summary>
        /// Takes a separate copy of the live settings, which RestoreSheetRefinementSettings,
        /// SheetItemRefinementSettingChanged and RefinedPropertiesHaveChanged use as the
        /// before-dialog state.
        /// </summary>
        public void PrepareOpenRefineDialog()
        {
            _previousSheetRefinementSettings = new SheetRefinementSettings();
            _previousSheetRefinementSettings.CopyFrom(_sheetRefinementSettings);
        }

        public string[] GetCurrentVisibleItemPropertyIds(bool ignoreVisibility=false)
        {
            // With ignoreVisibility every refinable item property id is returned in ItemSequence
            // order; the order matters because RefinedPropertiesHaveChanged compares these arrays
            // with SequenceEqual.
            return RefinableItemProperties.Where(x => ignoreVisibility || x.IsVisibleForItemRefinement)
                                          .Select(x => x.PropertyId)
                                          .ToArray();
        }

        public string[] GetCurrentVisibleSubitemPropertyIds(bool ignoreVisibility=false)
        {
            // The same rule as above for subitem properties, in SubitemSequence order.
            return RefinableSubitemProperties.Where(x => ignoreVisibility || x.IsVisibleForSubitemRefinement)
                                          .Select(x => x.PropertyId)
                                          .ToArray();
        }

        public string[] GetCurrentVisibleOverviewPropertyIds(bool ignoreVisibility=false)
        {
            // Uses all sheet properties in the order GetPropertiesForSheet returned them.
            return Properties.Where(x => ignoreVisibility || x.IsVisibleForOverviewRefinement)
                             .Select(x => x.PropertyId)
                             .ToArray();
        }

        /// <summary>
        /// Load all property values for the selected item
        /// </summary>
        public void LoadItemPropertyValuesForCurrentItem(string userId)
        {
            // A null selection makes the loader below log and return.
            var itemId = SelectedItemId;
            LoadItemPropertyValuesForItem(userId, itemId, null);
        }

        /// <summary>
        /// On a cache miss the item's stored values are read, optionally filtered, and wrapped into
        /// one container per sheet property; on a hit nothing is reloaded, so cached values stay
        /// until ClearCache or a new sheet load removes them.
        /// </summary>
        private void LoadItemPropertyValuesForItem(string userId, string itemId, Func<ItemPropertyValue[], ItemPropertyValue[]> propertyValueFilter)
        {
            if (itemId == null)
            {
                Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}] - no item selected", Sheet.SheetId));
                return;
            }

            // try the cache
            if (!TryGetItemPropertyValues(itemId, out IDictionary<string, MutableValueContainer> cachedItemValues))
            {
                // load data from database
                ItemPropertyValue[] propertyValues;
                using (var ctx = Context.DbContextFactory.Create())
                {
                    propertyValues = ctx.GetInitialItemPropertyValues(Sheet.SheetId, itemId).ToArray();
                }
                Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}, {1}] - found {2} property values", Sheet.SheetId, itemId, propertyValues.Length));
                // The optional filter can drop or replace fetched values before the containers are
                // built; the only caller passes null.
                if(propertyValueFilter != null)
                {
                    propertyValues = propertyValueFilter(propertyValues);
                }

                // intialize data
                cachedItemValues = Properties.ToDictionary(p => p.PropertyId,
                                                    p => GetMutableValueContainer(userId, itemId, p.PropertyId, Sheet.PropertyValueGroupId, propertyValues)
                                                );

                foreach (var tempKeyValuePair in cachedItemValues)
                {
                    var propertyValue = tempKeyValuePair.Value.ValueContainerAsItemPropertyValue();
                    Log.Debug(m => m("- property: '{0}', item: '{1}', value: '{2}'", tempKeyValuePair.Key, propertyValue.ItemId, propertyValue.ToValueString()));
                }

                // IDictionary.Add throws if the id is already present.
                _itemPropertyValueCache.Add(itemId, cachedItemValues);
            }
            else
            {
                Log.Debug(m => m("LoadPropertyValuesForCurrentItem[{0}, {1}] - property values already loaded", Sheet.SheetId, itemId));
            }

        }

        /// <summary>
        /// Create new item property value with default values
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="propertyId"></param>
        /// <param name="propertyValueGroupId"></param>
        /// <returns></returns>
        public ItemPropertyValue CreateNewItemPropertyValue(string userId, string itemId, string propertyId, string propertyValueGroupId)
        {
            // Builds an unsaved value with a new GUID id and no content; it reaches the database
            // only through PersistPropertyValue.
            return new ItemPropertyValue { ItemPropertyValueId = Guid.NewGuid().ToString(), ItemId = itemId, PropertyId = propertyId, PropertyValueGroupId = propertyValueGroupId, UserId = userId };
        }

        public ListViewSheetItemActionResult CreateItem(string trialId, string displayValue, string description, string barcode)
        {

            // The new item id is a GUID in the hyphenated D format.
            var itemId = $"{Guid.NewGuid():D}";

            var item = new Item {
                ItemId = itemId,
                DisplayName = displayValue,
                Description = description,
                Barcode = barcode,
                IsNew = true
            };

            var trialItem = new TrialItem
            {
                TrialId = trialId,
                ItemId = itemId,
                Sequence = int.MaxValue,
                IsSubitem = false
            };

            // update db
            using (var ctx = Context.DbContextFactory.Create())
            {
                ctx.InsertItem(item);
                ctx.InsertTrialItem(trialItem);
            }

            // update local list
            var sheetItem = new v_SheetItem
            {
                SheetId = Sheet.SheetId,
                ItemId = item.ItemId,
                Sequence = trialItem.Sequence,
                HasLocalChanges = false,
                IsSubitem = false,
                ETag = null
            };

            var newListViewSheetItem = new ListViewSheetItem(Sheet, sheetItem, item);

            // The index equals the current list length, so the new entry is appended at the same
            // position in all three parallel lists, keeping them aligned.
            var copyIndex = _listViewSheetItems.Count;

            _items.Insert(copyIndex, item);
            _sheetItems.Insert(copyIndex, sheetItem);
            _listViewSheetItems.Insert(copyIndex, newListViewSheetItem);

            // While a filter is active, the new item is stored as selected for the location
            // (Selected true, PreviousSelected false counts as added), so that it passes the
            // location filter.
            if (IsFilterActive)
            {
                var newSelectedLocationTrialItem = new SelectableListViewSheetItem(newListViewSheetItem, false) { Selected = true };
                var selectedItems = new List<SelectableListViewSheetItem>() { newSelectedLocationTrialItem };
                UpdateFilteredItems(selectedItems);
            }

            // update refinedListViewSheetItems
            UpdateRefinedSheetItems(out _, autoSort: true);

            // calculate new item index in refinedListViewSheetItems
            var newRefinedListViewItemIndex = RefinedListViewSheetItems.IndexOf(newListViewSheetItem);

            // the newly created item may not be part of the refined list view list, just return the first item then
            var selectedListViewSheetItem = newRefinedListViewItemIndex < 0 ? _listViewSheetItems[0] : newListViewSheetItem;

            return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.New, selectedListViewSheetItem.Item.ItemId, newRefinedListViewItemIndex);
        }


        /// <summary>
        /// Strips the parent's prefix only when the subitem name starts with it, e.g. parent A1 and
        /// subitem A1.3 give 3, while a subitem named B2 stays B2.
        /// </summary>
        public string GetSubitemDisplayName(Item parentItem, Item item)
        {
            var displayName = item.DisplayName;
            var prefix = GetSubitemDisplayNamePrefix(parentItem.DisplayName);

            if (displayName.IndexOf(prefix) == 0)
            {
                displayName = displayName.Substring(prefix.Length, displayName.Length - prefix.Length);
            }

            return displayName;
        }

        // In this case the Subitem prefix is parent item name and a dot.
        public string GetSubitemDisplayNamePrefix(string parentDisplayName)
        {
            return parentDisplayName + ".";
        }


        /// <summary>
        /// The new subitem is written to the database, placed inside its parent's block in the
        /// parallel lists at the position the current subitem ordering gives it, and then the
        /// refined list is rebuilt.
        /// </summary>
        public ListViewSheetItemActionResult CreateSubitem(string parentItemId, string displayValue, string description, string barcode)
        {
            if (parentItemId == null)
            {
                throw new ArgumentNullException(nameof(parentItemId));
            }

            if (displayValue == null)
            {
                throw new ArgumentNullException(nameof(displayValue));
            }
   
            // Finding the parent
            var parentItemListViewSheetItemIndex = _listViewSheetItems.FindIndex(x => x.Item.ItemId == parentItemId);
            if (parentItemListViewSheetItemIndex < 0)
            {
                throw new ApplicationException("parent item not found: '" + parentItemId + "'");
            }

            var itemId = $"{Guid.NewGuid():D}";

            var subitem = new Item
            {
                ItemId = itemId,
                ParentItemId = parentItemId,
                DisplayName = displayValue,
                Description = description,
                Barcode = barcode,
                IsNew = true
            };

            List<ListViewSheetItem> listViewSheetItemSubitems;
            v_SheetItem sheetItem;

            // update db
            using (var ctx = Context.DbContextFactory.Create())
            {
                ctx.InsertSubitem(subitem);
                // Refreshes the database's local-changes flags for the new subitem right after
                // inserting it.
                ctx.UpdateHasLocalChangesFlags(Sheet.SheetId, itemId);
            }

            // must keep track of the parents subitems, for calculating total number of items and the index of the new subitem later, the lazy way!
            _items[parentItemListViewSheetItemIndex].HasSubitems = true;
            // Returns the parent followed by its current subitems, which is the block the new
            // subitem is sorted into.
            listViewSheetItemSubitems = CreateSubitemSublist(parentItemListViewSheetItemIndex);

            // update local cache
            sheetItem = new v_SheetItem
            {
                SheetId = Sheet.SheetId,
                ItemId = subitem.ItemId,
                Sequence = _sheetItems[parentItemListViewSheetItemIndex].Sequence,
                HasLocalChanges = false,
                IsSubitem = true,
                ETag = null,
                ContextInformationId = _sheetItems[parentItemListViewSheetItemIndex].ContextInformationId
            };
            var newListViewSheetItem = new ListViewSheetItem(Sheet, sheetItem, subitem);

            listViewSheetItemSubitems.Add(newListViewSheetItem);

            // sort selected items
            var itemRefineUtil = new ItemRefineUtil(this, () => _sheetRefinementSettings);
            listViewSheetItemSubitems = itemRefineUtil.ApplySheetItemOrdering(listViewSheetItemSubitems, null);

            // calculate item index for "non-refined" sheet items
            var actualSubitemIndex = listViewSheetItemSubitems.IndexOf(newListViewSheetItem) + parentItemListViewSheetItemIndex;

            _items.Insert(actualSubitemIndex, subitem);
            _sheetItems.Insert(actualSubitemIndex, sheetItem);
            _listViewSheetItems.Insert(actualSubitemIndex, newListViewSheetItem);

            // update refinedListViewSheetItems
            var restoreSelection = ItemRefinement == ItemRefinement.Subitems && SubitemSortOptions.SortOrder != SortOrder.Default;
            UpdateRefinedSheetItems(out _, autoSort: restoreSelection);

            // calculate new item index in refinedListViewSheetItems
            var newRefinedListViewItemIndex = RefinedListViewSheetItems.IndexOf(newListViewSheetItem);

            // the newly created item may not be part of the refined list view list, just return the first item then
            var selectedListViewSheetItem = newRefinedListViewItemIndex < 0 ? _listViewSheetItems[parentItemListViewSheetItemIndex] : newListViewSheetItem;

            return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.New, selectedListViewSheetItem.Item.ItemId, newRefinedListViewItemIndex);
        }

        /// <summary>
        /// Empties both caches but keeps the selected item's entries, so its values and photos
        /// survive while every other item is loaded again on demand.
        /// </summary>
        public void ClearCache()
        {
            IDictionary<string, MutableValueContainer> tempPropertyValues = null;
            IDictionary<string, List<Photo>> tempPhotos = null;

            if (SelectedItemId != null)
            {
                // Save the cached dictionary for the selected item (if it exists)
                _itemPropertyValueCache.TryGetValue(SelectedItemId, out tempPropertyValues);
                _itemPropertyPhotosCache.TryGetValue(SelectedItemId, out tempPhotos);
            }

            // Clear all cached values
            _itemPropertyValueCache.Clear();
            _itemPropertyPhotosCache.Clear();

            // Reinsert the selected item cached dictionary
            if (tempPropertyValues != null)
            {
                // Re-added under the selected item's id, which is the same key SelectedItemId
                // produced above.
                _itemPropertyValueCache.Add(_selectedListViewSheetItem.Item.ItemId, tempPropertyValues);
            }

            if (tempPhotos != null)
            {
                _itemPropertyPhotosCache.Add(_selectedListViewSheetItem.Item.ItemId, tempPhotos);
            }
        }

        /// <summary>
        /// Collects the entry at parentItemIndex and every directly following subitem, stopping at
        /// the first later entry that is not a subitem; e.g. P1, s, s, P2 from index 0 gives P1, s,
        /// s.
        /// </summary>
        private List<ListViewSheetItem> CreateSubitemSublist(int parentItemIndex)
        {
            var result = new List<ListViewSheetItem>();

            for (var i = parentItemIndex; i < _listViewSheetItems.Count; i++)
            {
                if ((_listViewSheetItems[i].Item.ItemId != _listViewSheetItems[parentItemIndex].Item.ItemId) && !_listViewSheetItems[i].Item.IsSubitem)
                {
                    break;
                }

                result.Add(_listViewSheetItems[i]);
            }

            return result;
        }


        /// <summary>
        /// Edits the item's name, description and barcode in memory and in the database, then
        /// re-sorts the refined list.
        /// </summary>
        public ListViewSheetItemActionResult UpdateItem(string itemId, string displayValue, string description, string barcode)
        {
            if (ItemRefinement == ItemRefinement.Subitems)
            {
                throw new ApplicationException("unable to update items while 'Subitem' refinement is active");
            }

            // An unknown id makes FindIndex return -1, and the list indexer below then throws
            // ArgumentOutOfRangeException.
            var selectedIndex = _listViewSheetItems.FindIndex(x => x.Item.ItemId == itemId);

            var sheetItem = _listViewSheetItems[selectedIndex];
            var item = sheetItem.Item;
            item.DisplayName = displayValue;
            item.Description = description;
            item.Barcode = barcode;

            // update db
            using (var ctx = Context.DbContextFactory.Create())
            {
                // item is an existing item (in the database), so a simple update is ok here
                ctx.Update(item);
            }

            UpdateRefinedSheetItems(out _, autoSort: true);

            // Always reports index 0 together with the new size of the refined list.
            return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.Updated, sheetItem.Item.ItemId, 0, RefinedListViewSheetItems.Count);
        }

        /// <summary>
        /// Same edit as UpdateItem for a subitem, followed by re-ordering the parent's subitems,
        /// because a changed name can move the subitem inside its block.
        /// </summary>
        public ListViewSheetItemActionResult UpdateSubitem(string itemId, string displayValue, string description, string barcode)
        {
            if (ItemRefinement == ItemRefinement.Default)
            {
                throw new ApplicationException("unable to update subitems while 'Item' refinement is active");
            }

            var selectedIndex = _listViewSheetItems.FindIndex(x => x.Item.ItemId == itemId);

            var sheetItem = _listViewSheetItems[selectedIndex];
            var item = sheetItem.Item;
            item.DisplayName = displayValue;
            item.Description = description;
            item.Barcode = barcode;

            // update db
            using (var ctx = Context.DbContextFactory.Create())
            {
                // item is an existing item (in the database), so a simple update is ok here
                ctx.Update(item);
            }

            // determine index to move existing item to
            int? parentIndex = null;
            // Walks upward from the subitem and stops at the first parent entry above it.
            for (var i = selectedIndex; i >= 0 && !parentIndex.HasValue; i--)
            {
                if (_listViewSheetItems[i].Item.IsParentItem)
                {
                    parentIndex = i;
                }
            }

            if (!parentIndex.HasValue)
            {
                throw new ApplicationException("parent item not found");
            }

            // found parent index, get subitems list
            var subitems = CreateSubitemSublist(parentIndex.Value);

            // remove first item (because it's the parent!)
            subitems.RemoveAt(0);

            // sort selected items
            var itemRefineUtil = new ItemRefineUtil(this, () => _sheetRefinementSettings);
            var orderedSubitems = itemRefineUtil.ApplySheetItemOrdering(subitems, null);

            // overwrite all subitems
            for (int i = 0; i < orderedSubitems.Count; i++)
            {
                // The ordered subitems are written back to the positions directly after the parent
                // in all three lists, keeping them aligned.
                var index = parentIndex.Value + 1;
                _items[index + i] = orderedSubitems[i].Item;
                _sheetItems[index + i] = orderedSubitems[i].SheetItem;
                _listViewSheetItems[index + i] = orderedSubitems[i];
            }

            // update refinedListViewItems
            var restoreSelection = ItemRefinement == ItemRefinement.Subitems && SubitemSortOptions.SortOrder != SortOrder.Default;
            UpdateRefinedSheetItems(out _, autoSort: restoreSelection);

            // calculate new item index in refinedListViewSheetItems
            var newRefinedListViewItemIndex = RefinedListViewSheetItems.IndexOf(orderedSubitems[0]);

            // currently selected item should always be shown, it will be an "old" reference until renavigated
            return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.Updated, sheetItem.Item.ItemId, newRefinedListViewItemIndex, orderedSubitems.Count);
        }

        private void SelectFirstListViewItem()
        {
            // Leaves the selection null when the refined list is empty.
            SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
        }

        public void SetSelectedListViewSheetItem(string selectedItemId)
        {
            // Searches a copy of the refined list; an id not shown under the current refinement
            // falls back to the first refined entry, or null when the list is empty.
            var selectedItem = RefinedListViewSheetItems.ToList().FirstOrDefault(i => i.Item.ItemId == selectedItemId);
            if (selectedItem != null)
            {
                SelectedListViewSheetItem = selectedItem;
            }
            else
            {
                // The selection must have been removed due to refinement, select the first item
                SelectedListViewSheetItem = RefinedListViewSheetItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Deletes the item in the database, removes it from all parallel lists and from the
        /// refined list, and selects the first refined entry.
        /// </summary>
        public ListViewSheetItemActionResult DeleteItem(ListViewSheetItem itemToDelete)
        {
            // update db
            using (var ctx = Context.DbContextFactory.Create(DeletePhotoFileFunction))
            {
                ctx.DeleteItem(itemToDelete.Item.ItemId);
            }

            // The unrefined index is used for all three lists, which stay aligned because they
            // share positions.
            var index = _listViewSheetItems.IndexOf(itemToDelete);

            // update local state
            _items.RemoveAt(index);
            _sheetItems.RemoveAt(index);
            _listViewSheetItems.RemoveAt(index);

            var refinedItemIndex = RefinedListViewSheetItems.IndexOf(itemToDelete);

            if (refinedItemIndex >= 0)
            {
                _refinedListViewSheetItems.RemoveAt(refinedItemIndex);
            }

            SelectedListViewSheetItem = RefinedListViewSheetItems[0];

            // The index is the deleted item's former position in the refined list, or -1 if it was
            // not shown there.
            return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.Deleted, SelectedListViewSheetItem.Item.ItemId, refinedItemIndex);
        }

        public ListViewSheetItemActionResult DeleteSubitem(ListViewSheetItem itemToDelete)
        {
            // update db
            using (var ctx = Context.DbContextFactory.Create(DeletePhotoFileFunction))
            {
                ctx.DeleteSubitem(itemToDelete.Item.ItemId);
            }

            // update ui local state
            var index = _listViewSheetItems.IndexOf(itemToDelete);

            _items.RemoveAt(index);
            _sheetItems.RemoveAt(index);
            _listViewSheetItems.RemoveAt(index);

            // determine parent index
            var parentItemId = itemToDelete.Item.ParentItemId;
            // The parent is looked up after the removal, so its index already reflects the shorter
            // lists.
            var parentItemIndex = _items.FindIndex(x => x.ItemId == parentItemId);

            // update parents IsParentItem and HasSubitems state according to existence of subitems after removal
            _items[parentItemIndex].HasSubitems = (parentItemIndex + 1 < _items.Count) && (_items[parentItemIndex + 1].IsSubitem);

            // item on the refined list is not always present. Ex: when refinement is active and the subitems were only visible due to search refinement
            var refinedItemIndex = RefinedListViewSheetItems.IndexOf(itemToDelete);

            if (refinedItemIndex >= 0)
            {
                _refinedListViewSheetItems.RemoveAt(refinedItemIndex);
            }

            // if item refinement is set to only show subitems then show both parent and subitems if the last subitem was deleted
            if (ItemRefinement == ItemRefinement.Subitems && !_refinedListViewSheetItems.Any())
            {
                ItemRefinement = ItemRefinement.Both;
                SaveSheetRefinementSettings();
                UpdateRefinedSheetItems(out _, autoSort: false);
                SelectedListViewSheetItem = RefinedListViewSheetItems.Find(x => x.Item.ItemId == parentItemId) ?? RefinedListViewSheetItems[0];
                // Returns -1 because the refined list was rebuilt and the old index no longer
                // applies.
                return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.Deleted, SelectedListViewSheetItem.Item.ItemId, -1);
            }
            else
            {
                // Selects the parent when refinement shows it, else the first refined entry.
                SelectedListViewSheetItem = RefinedListViewSheetItems.Find(x => x.Item.ItemId == parentItemId) ?? RefinedListViewSheetItems[0];
                return new ListViewSheetItemActionResult(ListViewSheetItemActionResult.ResultType.Deleted, SelectedListViewSheetItem.Item.ItemId, refinedItemIndex);
            }
        }

        private void DeletePhotoFileFunction(Photo photo)
        {
            Context.FileSystem.DeletePhotoFiles(Context.Settings, photo);
        }

        // Notice: Do not do a db-operation here
        private MutableValueContainer GetMutableValueContainer(string userId, string itemId, string propertyId, string sheetPropertyValueGroupId, IEnumerable<ItemPropertyValue> propertyValues)
        {
            // Single-value properties use the shared container id instead of the sheet's group, so
            // the match below has to use the effective group.
            var actualPropertyValueGroupId = GetPropertyPropertyValueGroupId(propertyId, sheetPropertyValueGroupId);
            var propertyValue = propertyValues.FirstOrDefault(pv => pv.ItemId == itemId && pv.PropertyId == propertyId && pv.PropertyValueGroupId == actualPropertyValueGroupId);

            // A matching stored value is wrapped as is; otherwise a new unsaved value is created,
            // so every property gets a container.
            if (propertyValue != null)
            {
                return new MutableValueContainer(propertyValue, propertyValue.PropertyId);
            }
            else
            {
                propertyValue = CreateNewItemPropertyValue(userId, itemId, propertyId, actualPropertyValueGroupId);
                return new MutableValueContainer(propertyValue, propertyValue.PropertyId);
            }
        }

        /// <summary>
        /// Single-value properties always map to DbContext.SingleValuePropertyContainerId, all
        /// others to the given sheet group id; an unknown property id throws.
        /// </summary>
        public string GetPropertyPropertyValueGroupId(string propertyId, string sheetPropertyValueGroupId)
        {
            var property = _properties.FirstOrDefault(x => x.PropertyId == propertyId);

            if (property == null)
            {
                throw new ApplicationException($"property '{propertyId}' not found");
            }

            if (property.IsSingleValueProperty)
            {
                return DbContext.SingleValuePropertyContainerId;
            }

            return sheetPropertyValueGroupId;
        }

        /// <summary>
        /// Loads values and photos for refined positions firstItemPositionToLoad through
        /// lastItemPositionToLoad inclusive on a background task and tells the view when done, e.g.
        /// positions 5 and 9 give a range of 5 items.
        /// </summary>
        public void LoadPropertyValuesAndPhotosForItems(IObservationOverviewView view, int firstItemPositionToLoad, int lastItemPositionToLoad)
        {
            // load all properties values async for all items
            var items = _refinedListViewSheetItems.GetRange(firstItemPositionToLoad, lastItemPositionToLoad + 1 - firstItemPositionToLoad);
            var itemIds = items.Select(i => i.Item.ItemId).ToList();

            // only load items that are not already in the cache
            var filteredItemIds = itemIds.Except(_itemPropertyValueCache.Keys).ToArray();

            // Filled by the background task and read by the continuation, which runs only after
            // that task has finished.
            var filteredItemsIndexes = new List<int>();

            // When every id is cached, the method returns without calling view.ItemsLoaded.
            if (!filteredItemIds.Any())
            {
                Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - All items already in cache"));

                // Early exit if all items are present in cache
                return;
            }

            // CompareExchange sets the flag to 1 only if it was 0 and returns the old value; an
            // old value of 1 means a range is already loading, and this request is dropped, not
            // queued.
            if (Interlocked.CompareExchange(ref _isLoadingItemRange, 1, 0) == 1)
            {
                Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - Already loading an item range"));

                // Early exit if an item range is already loaded
                return;
            }

            Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems - Start loading {0} items", items.Count));

            Task.Run(() =>
                {
                    // load property values in bulk for all items
                    ItemPropertyValue[] propertyValues;
                    using (var ctx = Context.DbContextFactory.Create())
                    {
                        // One query fetches the values for all uncached ids at once.
                        propertyValues = ctx.GetInitialItemPropertyValues(Sheet.SheetId, filteredItemIds).ToArray();
                    }
                    Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems[{0}] - found {1} property values for {2} items", Sheet.SheetId, propertyValues.Length, filteredItemIds.Length));

                    foreach (var itemId in filteredItemIds)
                    {
                        var tempItemId = itemId;

                        // initialize data for each item
                        var cachedItemValues = Properties.ToDictionary(p => p.PropertyId,
                                                                       p => GetMutableValueContainer(view.UserId, tempItemId, p.PropertyId, Sheet.PropertyValueGroupId, propertyValues)
                        );

                        // store data in cache
                        _itemPropertyValueCache.Add(itemId, cachedItemValues);
                        Log.Debug(m => m("LoadPropertyValuesAndPhotosForItems[{0}] - Cached property values for item {1}", Sheet.SheetId, tempItemId, propertyValues.Length));

                        // store index of loaded item to notify view which items are refreshed
                        var refinedItemIndex = _refinedListViewSheetItems.FindIndex(i => i.Item.ItemId == itemId);

                        filteredItemsIndexes.Add(refinedItemIndex);

                        // Photos are loaded one item at a time, each through its own context.
                        LoadPhotosForItem(itemId);
                    }

                    return;
                })
                .ContinueWith(
                    t =>
                    {

                        // ContinueWith runs however the task ended, so the busy flag is reset and
                        // the view is notified even if loading threw.
                        Interlocked.Exchange(ref _isLoadingItemRange, 0);
                        view.ItemsLoaded(firstItemPositionToLoad, lastItemPositionToLoad, filteredItemsIndexes);
                        return;
                    });
        }


        /// <summary>
        /// A refinement mode is refused when it would show no items, with a message naming the mode
        /// through the translator.
        /// </summary>
        public bool IsItemRefinementAllowed(ItemRefinement itemRefinement, out string notAllowedReason)
        {
            var sheetItemCountForRefinement = GetSheetItemCountWithRefinement(itemRefinement);

            if (sheetItemCountForRefinement == 0)
            {
                var idText = itemRefinement.ToString();
                var nameUi = Context.Translator.Translate(new Translatable(idText));
                notAllowedReason = $"no items available for '{nameUi}' refinement";
                return false;
            }

            notAllowedReason = null;
            return true;
        }

        public void UpdateRefinedSheetItems(out string warningMessage, bool autoSort=true)
        {
            // The util reads the settings through a lambda, so it sees the values current at the
            // time it runs.
            var itemrefineUtil = new ItemRefineUtil(this, () => _sheetRefinementSettings);
            var sortedRefinedListViewSheetItems = itemrefineUtil.FilterAndSortItems(out warningMessage, autoSort);
            // The refined list is refilled in place instead of replaced, matching the readonly
            // field.
            _refinedListViewSheetItems.Clear();
            _refinedListViewSheetItems.AddRange(sortedRefinedListViewSheetItems);
        }

        /// <summary>
        /// For Subitems, the result is the subitems whose parent passes the location filter; for
        /// any other mode, the parent items that pass it. An empty filter list lets every item
        /// pass.
        /// </summary>
        public List<string> GetItemIdsForRefinementOption(ItemRefinement refinement)
        {
            if (refinement == ItemRefinement.Subitems)
            {
                return ListViewSheetItems.Where(lvsi => lvsi.Item.IsSubitem && IsItemInFilteredItems(lvsi.Item.ParentItemId)).Select(lvsi => lvsi.Item.ItemId).ToList();
            }
            else
            {
                return ListViewSheetItems.Where(lvsi => lvsi.Item.IsParentItem && IsItemInFilteredItems(lvsi.Item.ItemId)).Select(lvsi => lvsi.Item.ItemId).ToList();
            }
        }

        public void LoadPhotosForCurrentItem(bool forceReload = false)
        {
            LoadPhotosForItem(SelectedItemId, forceReload);
        }

        /// <summary>
        /// On a miss or with forceReload, a photo list is read for every sheet property within one
        /// context; the cache entry is set with the indexer, so a reload replaces the old entry.
        /// </summary>
        private void LoadPhotosForItem(string itemId, bool forceReload = false)
        {
            if (itemId == null)
            {
                Log.Debug(m => m("LoadPhotosForItem[{0}] - item id is null", Sheet.SheetId));
                return;
            }

            IDictionary<string, List<Photo>> itemPhotos;
            if (forceReload || !_itemPropertyPhotosCache.TryGetValue(itemId, out itemPhotos))
            {
                using (var ctx = Context.DbContextFactory.Create())
                {
                    itemPhotos = Properties.ToDictionary(p => p.PropertyId,
                                                         p => ctx.GetItemPropertyPhotoForItem(itemId, p.PropertyId, Sheet.PropertyValueGroupId));
                }

                foreach (var tempKeyValuePair in itemPhotos)
                {
                    Log.Debug(m => m("LoadPhotosForItem - property: '{0}', item: '{1}', photo count: '{2}'", tempKeyValuePair.Key, itemId, tempKeyValuePair.Value.Count));
                }

                _itemPropertyPhotosCache[itemId] = itemPhotos;
                return;
            }
            else
            {
                Log.Debug(m => m("LoadPhotosForItem[{0}, {1}] - photos already loaded", Sheet.SheetId, itemId));
            }
        }


        /// <summary>
        /// First loading step; the second one is InitializeItemsForSheet.
        /// </summary>
        public void InitializeForSheetId(string userId, string sheetId)
        {
            using (var ctx = Context.DbContextFactory.Create())
            {
                LoadInitialSheetData(ctx, sheetId, userId);
            }
        }

        /// <summary>
        /// Second loading step; it relies on _sheet and _userId set by LoadInitialSheetData.
        /// </summary>
        public void InitializeItemsForSheet(string sheetId)
        {
            // database load
            using (var ctx = Context.DbContextFactory.Create())
            {
                // Items and sheet items are loaded from the same sheet and later paired by index,
                // so both queries must return the same items in the same order.
                LoadItemsImpl(ctx, sheetId);
                LoadSheetItemsImpl(ctx, sheetId);
                LoadFilteredItemsForSheet(ctx, _sheet.TrialId, _sheet.LocationId, _userId);
            }

            // prepare local list
            InitializeListViewSheetItems();

            // apply refinement
            UpdateRefinedSheetItems(out _, autoSort: true);
        }

        /// <summary>
        /// Fails on a missing sheet, on an empty item list, or on differing counts, because the
        /// list view entries are built by pairing _items and _sheetItems by index.
        /// </summary>
        private void InitializeListViewSheetItems()
        {
            if (Sheet == null)
            {
                throw new ApplicationException("sheet is null");
            }

            if (!_items.Any())
            {
                throw new ApplicationException($"sheet '{Sheet.DisplayName}' (id: '{Sheet.SheetId}') has no items");
            }

            if (_items.Count != _sheetItems.Count)
            {
                throw new ApplicationException($"invalid number of items/sheetitems ({_items.Count}/{_sheetItems.Count})");
            }

            using (LogUtils.TimedDebugLog(Log, ms => $"listview sheetitems created in {ms} ms"))
            {
                _listViewSheetItems = new List<ListViewSheetItem>(_items.Count);

                for (var i = 0; i < _sheetItems.Count; i++)
                {
                    _listViewSheetItems.Insert(i, new ListViewSheetItem(Sheet, _sheetItems[i], _items[i]));
                }

                // Determine if the sheet item should have subitems.
                for (var i = 0; i < _listViewSheetItems.Count; i++)
                {
                    if (_listViewSheetItems[i].Item.IsSubitem)
                    {
                        _listViewSheetItems[i].Item.HasSubitems = true;
                    }
                    else
                    {
                        // check that the item list contains at least one more item.
                        var next = i + 1;
                        if (_listViewSheetItems[i].Item.IsParentItem && next < _listViewSheetItems.Count)
                        {
                            _listViewSheetItems[i].Item.HasSubitems = _listViewSheetItems[next].Item.IsSubitem;
                        }
                    }
                }
            }
        }

        public int FindCurrentItemIndex()
        {
            // -1 when nothing is selected or the selection is not in the refined list.
            return RefinedListViewSheetItems.FindIndex(i => i.Item.ItemId == SelectedItemId);
        }

        private ObservationApiContext Context => _contextHolder.Context;

        public void EnsureValidListViewSheetItemIsSelected()
        {
            // A selection that refinement now hides is replaced by the first refined entry, or by
            // null when the list is empty.
            if (SelectedListViewSheetItem == null || RefinedListViewSheetItems.All(x => x.Item.ItemId != SelectedListViewSheetItem.Item.ItemId))
            {
                SelectFirstListViewItem();
            }
        }

        public SheetPropertyView GetProperty(string propertyId)
        {
            // SingleOrDefault throws if two properties share the id; an unknown id throws
            // ApplicationException.
            var property = Properties.SingleOrDefault(x => x.PropertyId == propertyId);

            if (property == null)
            {
                throw new ApplicationException($"property not found: '{propertyId}'");
            }

            return property;
        }


        /// <summary>
        /// Save all local property values for the selected item
        /// </summary>
        public void PersistPropertyValues()
        {
            // No selection means nothing to save.
            if (SelectedListViewSheetItem == null)
            {
                return;
            }

            PersistPropertyValues(SelectedListViewSheetItem.Item.ItemId);
        }

        public void PersistPropertyValues(string itemId)
        {
            // Early exit if no property values are present for the selected item. This should only happen if this method is called without properties cached.
            if (!TryGetItemPropertyValues(itemId, out IDictionary<string, MutableValueContainer> cachedItemValues))
            {
                return;
            }

            using (var ctx = Context.DbContextFactory.Create())
            {
                // Only containers whose state is not Unchanged are processed.
                var valueContainersToUpdate = cachedItemValues.Values.Where(x => x.State != MutableValueContainerState.Unchanged).ToArray();

                foreach (var mutableValueContainer in valueContainersToUpdate)
                {
                    PersistPropertyValue(ctx, mutableValueContainer);
                }

                // Update the HasLocalChanges flag for the current item, the logic for this flag is specified in the database.
                if (valueContainersToUpdate.Any())
                {
                    UpdateSheetItemHasLocalChangesFlag(ctx, Sheet.SheetId, itemId);
                }
            }
        }

        /// <summary>
        /// The database recomputes the flag first, the view row is then read back, and its
        /// HasLocalChanges value is copied to the in-memory sheet item; either row missing throws.
        /// </summary>
        public void UpdateSheetItemHasLocalChangesFlag(DbContext ctx, string sheetId, string itemId)
        {
            using (LogUtils.TimedDebugLog(Log, ms => $"update local changes flags in {ms} ms"))
            {
                ctx.UpdateHasLocalChangesFlags(sheetId, itemId);
            }

            var sheetItemInDb = ctx.Find<v_SheetItem>(x => x.SheetId == Sheet.SheetId && x.ItemId == itemId);

            if (sheetItemInDb == null)
            {
                throw new ApplicationException($"sheet item not found in db [sheet: '{Sheet.SheetId}', item: '{itemId}']");
            }

            var sheetItemInMemory = SheetItems.SingleOrDefault(x => x.SheetId == sheetItemInDb.SheetId && x.ItemId == sheetItemInDb.ItemId);
            if (sheetItemInMemory == null)
            {
                throw new ApplicationException($"in memory sheet item not found [sheet: '{Sheet.SheetId}', item: '{itemId}']");
            }

            sheetItemInMemory.HasLocalChanges = sheetItemInDb.HasLocalChanges;
        }

        /// <summary>
        /// Checks run in a fixed order: read-only properties are skipped, non-empty values must
        /// pass the type's validator, and only then is the action chosen by the container's state
        /// performed.
        /// </summary>
        private void PersistPropertyValue(DbContext ctx, MutableValueContainer mutableValueContainer)
        {
            var temp = mutableValueContainer;
            var propertyValue = temp.ValueContainerAsItemPropertyValue();
            Log.Debug(m => m("PersistPropertyValue [{0}, {1}, {2}]: {3}, '{4}' => '{5}'", propertyValue.ItemId, propertyValue.PropertyId, propertyValue.PropertyValueGroupId, temp.State, temp.OriginalValue, temp.ValueContainer.ToValueString()));

            // We just want to keep the last typed value for validation for display purposes (because we change its value after successful update)
            SheetPropertyView property = GetProperty(temp.PropertyId);

            if(IsPropertyReadOnly(property, propertyValue.ItemId))
            {
                // A read-only skip returns without touching HasErrors.
                Log.Warn(m => m("PersistPropertyValue - Tried to save propertyValue for item {0} for readonly property {1} -- ignored", propertyValue.ItemId, propertyValue.PropertyId));
                return;
            }
            
            var validationInterface = Context.GetValidatorStrategy(property.PropertyTypeId);

            // Validate the model
            if (!temp.ValueContainer.IsEmpty && !validationInterface.IsValid(temp.ValueContainer, property.Constraints, out var message))
            {
                // An invalid value is marked with HasErrors and nothing is written; the container
                // keeps its state.
                mutableValueContainer.HasErrors = true;
                Log.Warn(m => m("Tried to save propertyValue {0}, but it doesn't pass validation with message '{1}'", propertyValue.ItemId, message));
                return;
            }

            mutableValueContainer.HasErrors = false;

            switch (temp.State)
            {
                case MutableValueContainerState.Added:
                    AddMutableValueContainer(temp, ctx);
                    break;

                case MutableValueContainerState.Modified:
                    ModifyMutableValueContainer(temp, ctx);
                    break;

                case MutableValueContainerState.Deleted:
                    DeleteMutableValueContainer(temp, ctx);
                    break;

                case MutableValueContainerState.Unchanged:
                    break;

                default:
                    // Any state value outside the four cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Read-only flags are chosen by whether the sheet item is a subitem; a null flag counts as
        /// writable, and an item missing from SheetItems throws.
        /// </summary>
        private bool IsPropertyReadOnly(SheetPropertyView property, string itemId)
        {
            // check if property is read only
            var sheetItem = SheetItems.FirstOrDefault(i => i.ItemId == itemId);

            if (sheetItem == null)
            {
                throw new ApplicationException("item '" + itemId + "' not found");
            }

            if (!sheetItem.IsSubitem)
            {
                return property.IsReadOnlyItems.GetValueOrDefault();
            }
            
            return property.IsReadOnlySubitems.GetValueOrDefault();
        }



        /// <summary>
        /// The sheet's user and a new observation time are stamped on the value before it is
        /// stored.
        /// </summary>
        private void AddMutableValueContainer(MutableValueContainer mutableValueContainer, DbContext ctx)
        {
            var propertyValue = mutableValueContainer.ValueContainerAsItemPropertyValue();
            var newDateTime = GetObservationDateTime(Sheet.SheetId, propertyValue.ItemId, mutableValueContainer.PropertyId);

            propertyValue.UserId = Sheet.UserId;
            propertyValue.ObservationDateTime = newDateTime;

            // A value that has original JSON is treated as a change to an existing observation;
            // without it, the value is new.
            if (!string.IsNullOrEmpty(propertyValue.OriginalValueJson))
            {
                propertyValue.IsNew = false;
                propertyValue.IsDeleted = false;
                propertyValue.IsChanged = true;
            }
            else
            {
                propertyValue.IsDeleted = false;
                propertyValue.IsChanged = false;
                propertyValue.IsNew = true;
            }

            InsertOrUpdateItemPropertyValue(ctx, propertyValue);

            // The container takes the saved value back after the write.
            mutableValueContainer.SetPropertyValue(propertyValue);
        }

        private void ModifyMutableValueContainer(MutableValueContainer mutableValueContainer, DbContext ctx)
        {
            var propertyValue = mutableValueContainer.ValueContainerAsItemPropertyValue();
            var newDateTime = GetObservationDateTime(Sheet.SheetId, propertyValue.ItemId, propertyValue.PropertyId);

            // Flags mark the value as changed and neither new nor deleted, and the sheet's user
            // and a fresh time are stamped on it.
            propertyValue.IsNew = false;
            propertyValue.IsDeleted = false;
            propertyValue.IsChanged = true;
            propertyValue.UserId = Sheet.UserId;
            propertyValue.ObservationDateTime = newDateTime;

            InsertOrUpdateItemPropertyValue(ctx, propertyValue);

            mutableValueContainer.SetPropertyValue(propertyValue);
        }

        private void DeleteMutableValueContainer(MutableValueContainer mutableValueContainer, DbContext ctx)
        {
            var propertyValue = mutableValueContainer.ValueContainerAsItemPropertyValue();

            // A new value that is deleted is removed outright: its row is deleted by id and the
            // container gets a fresh unsaved value with a new GUID.
            if (propertyValue.IsNew)
            {
                // Don't keep any new and deleted values

                // Reuse old database id for next property value
                var actualPropertyValueGroupId = GetPropertyPropertyValueGroupId(propertyValue.PropertyId, propertyValue.PropertyValueGroupId);
                var newPropertyValue = CreateNewItemPropertyValue(propertyValue.UserId, propertyValue.ItemId, propertyValue.PropertyId, actualPropertyValueGroupId);

                ctx.DeletePropertyValueById(propertyValue.ItemPropertyValueId);

                mutableValueContainer.SetPropertyValue(newPropertyValue);
            }
            else
            {
                var newDateTime = GetObservationDateTime(Sheet.SheetId, propertyValue.ItemId, propertyValue.PropertyId);

                // An existing value is kept as a row flagged deleted, with the container's content
                // cleared and the sheet's user and a new time stamped on it.
                propertyValue.IsNew = false;
                propertyValue.IsChanged = false;
                propertyValue.IsDeleted = true;
                propertyValue.UserId = Sheet.UserId;
                propertyValue.ObservationDateTime = newDateTime;

                mutableValueContainer.ValueContainer.Clear();

                InsertOrUpdateItemPropertyValue(ctx, propertyValue);

                mutableValueContainer.SetPropertyValue(propertyValue);
            }

        }

        private void InsertOrUpdateItemPropertyValue(DbContext ctx, ItemPropertyValue propertyValue)
        {
            // The new and deleted flags are mutually exclusive; a value carrying both is rejected.
            if (propertyValue.IsNew && propertyValue.IsDeleted)
            {
                throw new ApplicationException("invalid property value (new and deleted)");
            }

            var savedValue = ctx.GetItemPropertyValue(propertyValue.ItemPropertyValueId);

            // No row with this id means insert, which must affect exactly one row.
            if (savedValue == null)
            {
                Log.Debug(m => m("Inserting property value with id '{0}' and value '{1}'", propertyValue.ItemPropertyValueId, propertyValue.ToValueString()));
                var rowsAffected = ctx.InsertItemPropertyValue(propertyValue);

                if (rowsAffected != 1)
                {
                    throw new InvalidOperationException("Unable to insert property value");
                }
                else
                {
                    var property = Properties.FirstOrDefault(x => x.PropertyId == propertyValue.PropertyId);
                    Log.Info(m => m("Inserted value for property '{0}'.", property != null ? property.Name : "[unknown]"));
                }
            }
            else
            {
                IValueContainer vc1 = savedValue;
                IValueContainer vc2 = propertyValue;

                // An existing row is updated only when its stored value is empty or IsEqualTo
                // reports a difference; otherwise nothing is written.
                if (vc1.IsEmpty || !vc1.IsEqualTo(vc2))
                {
                    Log.Debug(m => m("Updating property value with id '{0}'", propertyValue.ItemPropertyValueId));

                    var rowsAffected = ctx.UpdateItemPropertyValue(propertyValue);

                    // The update must affect exactly one row, otherwise it throws.
                    if (rowsAffected != 1)
                    {
                        throw new InvalidOperationException("Unable to update property value");
                    }
                    else
                    {
                        var property = Properties.FirstOrDefault(x => x.PropertyId == propertyValue.PropertyId);
                        Log.Info(m => m("Updated value for property '{0}'.", property != null ? property.Name : "[unknown]"));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the current UTC time; subclasses can override it to supply another timestamp.
        /// </summary>
        protected virtual DateTime GetObservationDateTime(string sheetId, string itemId, string propertyId)
        {
            return DateTime.UtcNow;
        }

        public void RefreshPropertiesList()
        {
            // Needs a selected item, since CreateListViewPropertyItems reads its IsParentItem.
            ListViewPropertyItems = CreateListViewPropertyItems();
        }

        private ListViewPropertyItem[] CreateListViewPropertyItems()
        {
            // Parents get the item properties and subitems the subitem properties, including
            // hidden ones, because the refinable arrays are not filtered by visibility.
            var listViewPropertyItems = (SelectedListViewSheetItem.Item.IsParentItem ? _refinableItemProperties : _refinableSubitemProperties)
                .Select(property => new ListViewPropertyItem(property, null))
                .ToArray();

            foreach (var item in listViewPropertyItems)
            {
                UpdateSingleListViewPropertyItem(item);
            }

            return listViewPropertyItems;
        }

        public void UpdateSingleListViewPropertyItem(ListViewPropertyItem item)
        {
            // Without a selection the row is shown empty and without a photo.
            if (SelectedItemId == null)
            {
                // if no item is currently selected clear all properties
                item.PropertyValueString = string.Empty;
                item.HasPhoto = false;
                return;
            }

            var tempPropertyValue = GetPropertyValue(SelectedItemId, item.Property.PropertyId);

            // An uncached value leaves the previous PropertyValueString unchanged; HasPhoto only
            // reflects photos already in the cache.
            if (tempPropertyValue != null)
            {
                item.PropertyValueString = GetPropertyValueDisplayName(tempPropertyValue.ValueContainer, item.Property);
            }
            item.HasPhoto = GetPhotosForItemAndProperty(SelectedItemId, item.Property.PropertyId).Any();

        }


        /// <summary>
        /// Stores a new photo row and its link to item, property and group with
        /// PhotoNeedsToBeUploaded set; read-only properties are skipped with a warning.
        /// </summary>
        public void CreatePhoto(PhotoIdentifier photoIdentifier)
        {
            var propertyId = photoIdentifier.PropertyId;
            var itemId = photoIdentifier.ItemId;

            // check if property is read only
            var sheetProperty = GetProperty(propertyId);
            if(IsPropertyReadOnly(sheetProperty, itemId))
            {
                Log.Warn(m => m("Tried to save photo for readonly property {0} -- ignored", propertyId));
                return;
            }

            using (var ctx = Context.DbContextFactory.Create())
            {
                var photoId = Guid.NewGuid().ToString();
                var timestamp = DateTime.UtcNow;
                // The photo is owned by the sheet's user, the same user IsUserAllowedToDeletePhoto
                // matches against.
                var userId = Sheet.UserId;

                var photo = new Photo
                               {
                                   PhotoId = photoId,
                                   DateTimeCreated = timestamp,
                                   FileName = photoIdentifier.FileName,
                                   UserId = userId
                               };

                Log.Debug(m => m("Inserting image {0} => {1}", photo.PhotoId, photo.FileName));

                ctx.Insert(photo);

                var propertyValueGroupId = photoIdentifier.PropertyValueGroupId;

                var itemPropertyPhoto = new ItemPropertyPhoto
                                           {
                                               PhotoId = photoId,
                                               ItemId = photoIdentifier.ItemId,
                                               PropertyId = photoIdentifier.PropertyId,
                                               PropertyValueGroupId = propertyValueGroupId,
                                               PhotoNeedsToBeUploaded = true
                                           };

                // The photo cache is not updated here; LoadPhotosForItem with forceReload picks up
                // the new photo.
                ctx.Insert(itemPropertyPhoto);

            }
        }

        public List<List<Photo>> GetPhotosGroupedByDayForProperty(string propertyId)
        {
            // Groups the selected item's photos by calendar date of DateTimeCreated, newest day
            // first and newest photo first within each day.
            var result = GetPhotosForItemAndProperty(SelectedItemId, propertyId)
                            .OrderByDescending(p => p.DateTimeCreated)
                            .ToList()
                            .GroupBy(p => p.DateTimeCreated.Date)
                            .OrderByDescending(d => d.Key)
                            .Select(d => d.ToList())
                            .ToList();

            return result;
        }


        public List<Photo> GetPhotosForItemAndProperty(string itemId, string propertyId)
        {
            // Reads only the photo cache; a null id, an uncached item or an unknown property all
            // give a new empty list.
            if (itemId == null)
            {
                // When no item is selected return an empty list.
                return new List<Photo>();
            }

            if (_itemPropertyPhotosCache.TryGetValue(itemId, out IDictionary<string, List<Photo>> tempPropertyPhotos))
            {
                // Photos has been cached.
                if (tempPropertyPhotos.TryGetValue(propertyId, out List<Photo> photos))
                {
                    Log.Debug(m => m("GetPhotosForItemAndProperty['{0}', '{1}'] - found photos: {2}", itemId, propertyId, photos.Count));
                    return photos;
                }
            }

            // No photos found, return an empty list.
            Log.Debug(m => m("GetPhotosForItemAndProperty['{0}', '{1}'] - no photos found", itemId, propertyId));
            return new List<Photo>();
        }


        /// <summary>
        /// Returns null instead of false when the item or the property is not cached.
        /// </summary>
        private MutableValueContainer GetPropertyValue(string itemId, string propertyId)
        {
            if (!TryGetPropertyValue(itemId, propertyId, out var temp))
            {
                return null;
            }

            return temp;
        }

        public bool TryGetPropertyValue(string itemId, string propertyId, out MutableValueContainer tempPropertyValue)
        {
            if (TryGetItemPropertyValues(itemId, out IDictionary<string, MutableValueContainer> cachedValues))
            {
                if (cachedValues.TryGetValue(propertyId, out tempPropertyValue))
                {
                    var valueContainer = tempPropertyValue.ValueContainer;
                    Log.Debug(m => m("TryGetPropertyValue['{0}', '{1}'] - found property value: '{2}'", itemId, propertyId, valueContainer.ToValueString()));
                    return true;
                }
            }

            Log.Debug(m => m("TryGetPropertyValue['{0}', '{1}'] - no property value found", itemId, propertyId));
            tempPropertyValue = null;
            return false;
        }

        /// <summary>
        /// Empty values show as an empty string, code table values as their display name or an
        /// empty string when the id is unknown, and all other types as their raw value string.
        /// </summary>
        public string GetPropertyValueDisplayName(IValueContainer propertyValue, IPropertyViewModel property)
        {
            if (propertyValue.IsEmpty)
            {
                return string.Empty;
            }

            var valueString = propertyValue.ToValueString();

            if (property.PropertyTypeId == "codetablevalue")
            {
                if (!CodeTableValueIdDisplayNameMap.TryGetValue(valueString, out string temp))
                {
                    return string.Empty;
                }

                return temp;
            }
            else
            {
                return valueString;
            }
        }

        /// <summary>
        /// Needs the snapshot from PrepareOpenRefineDialog; it compares the refinement mode and
        /// both sort option objects against it.
        /// </summary>
        public bool SheetItemRefinementSettingChanged()
        {
            return ItemRefinement != _previousSheetRefinementSettings.ItemRefinement ||
                   ItemSortOptions != _previousSheetRefinementSettings.ItemSortOptions ||
                   SubitemSortOptions != _previousSheetRefinementSettings.SubitemSortOptions;
        }

        /// <summary>
        /// False until a snapshot exists; each visible id list is compared with SequenceEqual, so a
        /// reordering alone also counts as a change.
        /// </summary>
        public bool RefinedPropertiesHaveChanged()
        {
            if (_previousSheetRefinementSettings == null)
            {
                return false;
            }

            // check item props for changes
            if (!GetCurrentVisibleItemPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleItemPropertyIds))
            {
                return true;
            }

            // check subitem props for changes
            if (!GetCurrentVisibleSubitemPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleSubitemPropertyIds))
            {
                return true;
            }

            // check overview props for changes
            if (!GetCurrentVisibleOverviewPropertyIds().SequenceEqual(_previousSheetRefinementSettings.VisibleOverviewPropertyIds))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the overview cells for one item from cached values and photos; an uncached item
        /// is returned with its earlier cells kept.
        /// </summary>
        public ObservationOverviewItem GetObservationOverviewItemValues(IEnumerable<SheetPropertyView> properties, ObservationOverviewItem item)
        {
            var itemId = item.ItemId;

            if (!TryGetItemPropertyValues(itemId, out IDictionary<string, MutableValueContainer> cachedItemValues))
            {
                return item;
            }

            item.ObservationOverviewValues.Clear();

            var sheetPropertyViewArray = properties.ToArray();
            string lastItemPropertyId = null;

            // It's enough to support back to one step
            for (int i = sheetPropertyViewArray.Length - 1; i >= 1; i--)
            {
                var currentSheetPropertyView = sheetPropertyViewArray[i];
                var previousSheetPropertyView = sheetPropertyViewArray[i - 1];

                if (!currentSheetPropertyView.IsItemProperty && !currentSheetPropertyView.IsSubitemProperty)
                {
                    if (previousSheetPropertyView.IsSubitemProperty || previousSheetPropertyView.IsItemProperty)
                    {
                        lastItemPropertyId = previousSheetPropertyView.PropertyId;
                        break;
                    }
                }
            }

            foreach (var property in sheetPropertyViewArray)
            {
                var propertyId = property.PropertyId;
                var tempPropertyValue = GetPropertyValue(itemId, propertyId);

                // Editing is allowed for item properties on parent items and for subitem
                // properties on subitems.
                var allowEdit = (item.IsParentItem && property.IsItemProperty) || (item.IsSubitem && property.IsSubitemProperty);

                var observationOverviewValue = new ObservationOverviewValue()
                {
                    PropertyId = propertyId,
                    ItemId = itemId,
                    AllowEdit = allowEdit,
                    IsLastItemProperty = propertyId == lastItemPropertyId,
                    IsReadOnlyProperty = item.IsSubitem ? (property.IsReadOnlySubitems.HasValue ? property.IsReadOnlySubitems.Value : false) : (property.IsReadOnlyItems.HasValue ? property.IsReadOnlyItems.Value : false),
                    PropertyValueDisplayName = tempPropertyValue == null ? string.Empty : GetPropertyValueDisplayName(tempPropertyValue.ValueContainer, property),
                    HasPhoto = GetPhotosForItemAndProperty(itemId, propertyId).Any(),
                };

                item.ObservationOverviewValues.Add(observationOverviewValue);

            }

            return item;
        }

        public ListViewSheetItem GetNextItemListViewSheetItem()
        {
            // Throws on an empty refined list.
            if (!RefinedListViewSheetItems.Any())
            {
                throw new ApplicationException("");
            }

            // Wraps to the first entry; with no selection the index is -1, so it also starts at
            // the first entry.
            var nextItemListIndex = FindCurrentItemIndex() + 1;

            if (nextItemListIndex >= RefinedListViewSheetItems.Count)
            {
                nextItemListIndex = 0;
            }

            return RefinedListViewSheetItems[nextItemListIndex];
        }

        public ListViewSheetItem GetPreviousItemListViewSheetItem()
        {
            // Unlike the next-item method, an empty list gives null here.
            if (!RefinedListViewSheetItems.Any())
            {
                return null;
            }

            // With no selection the index is -2 and wraps to the last entry, as does moving back
            // from the first one.
            var previousItemListIndex = FindCurrentItemIndex() - 1;

            if (previousItemListIndex < 0)
            {
                previousItemListIndex = RefinedListViewSheetItems.Count - 1;
            }

            return RefinedListViewSheetItems[previousItemListIndex];
        }

        /// <summary>
        /// Deletion is allowed only for a photo owned by the sheet's user that is linked to the
        /// selected item, this property and the effective group, and that has not been uploaded
        /// yet.
        /// </summary>
        public bool IsUserAllowedToDeletePhoto(string propertyId, string photoId)
        {
            // Validate propertyValueGroupId
            var actualPropertyValueGroupId = GetPropertyPropertyValueGroupId(propertyId, Sheet.PropertyValueGroupId);

            // Load from database
            using (var ctx = Context.DbContextFactory.Create())
            {
                var photo = ctx.Find<Photo>(p => p.PhotoId == photoId && p.UserId == Sheet.UserId);

                var itemPropertyPhoto = ctx.Find<ItemPropertyPhoto>(i => i.PhotoId == photoId && i.PropertyId == propertyId && i.ItemId == SelectedItemId && i.PropertyValueGroupId == actualPropertyValueGroupId);

                if (photo != null && itemPropertyPhoto != null && itemPropertyPhoto.PhotoNeedsToBeUploaded)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the snapshot back into the live settings and reapplies the visibility flags to
        /// the properties; it needs PrepareOpenRefineDialog to have run first.
        /// </summary>
        public void RestoreSheetRefinementSettings()
        {
            _sheetRefinementSettings.CopyFrom(_previousSheetRefinementSettings);
            ApplySheetRefinementSettings();
        }

        public ListViewSheetItem GetParentOfSelectedItem()
        {
            if (SelectedListViewSheetItem == null)
            {
                Log.Warn(m => m("GetParentOfSelectedItem - selected list view sheet item not set"));
                return null;
            }

            if (SelectedListViewSheetItem.Item.IsParentItem)
            {
                return SelectedListViewSheetItem;
            }

            // A parent entry is returned as is; for a subitem, the walk goes upward through the
            // unrefined list. A selection missing from that list gives -1, skips the loop and ends
            // in null.
            var currentItemIndex = ListViewSheetItems.IndexOf(SelectedListViewSheetItem);

            while (currentItemIndex > 0)
            {
                var item = ListViewSheetItems[--currentItemIndex];
                if (item.Item.IsParentItem)
                {
                    return item;
                }
            }

            Log.Debug(m => m("GetParentOfSelectedItem - parent not found"));
            return null;
        }

        // Return the subitems up util the next parent
        public List<ListViewSheetItem> GetSubitemDisplayNames(ListViewSheetItem parentItem)
        {
            var subitems = new List<ListViewSheetItem>();

            // A parent missing from the list gives IndexOf -1 and a start of 0, which the > 0 test
            // turns into an empty result; otherwise the consecutive subitems after the parent are
            // returned.
            var subitemIndex = ListViewSheetItems.IndexOf(parentItem) + 1;

            while (subitemIndex > 0 && subitemIndex < ListViewSheetItems.Count && ListViewSheetItems[subitemIndex].Item.IsSubitem)
            {
                subitems.Add(ListViewSheetItems[subitemIndex++]);
            }

            return subitems;
        }

        /// <summary>
        /// Get activityid and version number from the database, if the observer is not the trial owner
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public ItemExtraInfo GetItemExtraInfo(string itemId)
        {
            // Returns null without querying when item details are hidden for this trial user.
            if (_trialUser.HideItemDetails)
            {
                return null;
            }

            using (var ctx = Context.DbContextFactory.Create())
            {
                return ctx.GetItemExtraInfo(itemId);
            }
        }

        public List<SelectableListViewSheetItem> CreateSelectableListViewSheetItems()
        {
            var selectableListViewSheetItems = new List<SelectableListViewSheetItem>();

            // When used in the future it's assumed that only items are used in the selection, just like the current web app implementation.
            foreach (var i in ListViewSheetItems)
            {
                // Only parent items are offered, each marked selected if it is stored as selected
                // for the location.
                if (i.Item.IsParentItem)
                {
                    var selected = IsItemSelected(i.Item.ItemId);
                    var slvsi = new SelectableListViewSheetItem(i, selected);
                    selectableListViewSheetItems.Add(slvsi);
                }
            }

            return selectableListViewSheetItems;
        }

        private bool IsItemSelected(string itemId)
        {
            return _filteredItems.Any(i => i.ItemId == itemId);
        }

        public bool IsItemInFilteredItems(string itemId)
        {
            // An empty selection list means no filter, so every item passes.
            return _filteredItems.Count == 0 || IsItemSelected(itemId);
        }

        public void UpdateFilteredItems(List<SelectableListViewSheetItem> selectableListViewSheetItems, Sheet sheet, string userId)
        {
            using (var ctx = Context.DbContextFactory.Create())
            {
                // Entries that switched from unselected to selected are inserted and those that
                // switched back are deleted, e.g. PreviousSelected false and Selected true adds
                // the item; afterwards the list is reloaded from the database.
                var addedItemIds = selectableListViewSheetItems.Where(slvsi => slvsi.Selected && !slvsi.PreviousSelected).Select(slvsi => slvsi.ListViewSheetItem.Item.ItemId).ToList();
                AddSelectedLocationTrialItems(ctx, addedItemIds);

                var deletedItemIds = selectableListViewSheetItems.Where(slvsi => !slvsi.Selected && slvsi.PreviousSelected).Select(slvsi => slvsi.ListViewSheetItem.Item.ItemId).ToList();
                DeleteSelectedLocationTrialItems(ctx, deletedItemIds);

                LoadFilteredItemsForSheet(ctx, sheet.TrialId, sheet.LocationId, userId);
            }
        }

        public void UpdateFilteredItems(List<SelectableListViewSheetItem> selectableListViewSheetItems)
        {
            UpdateFilteredItems(selectableListViewSheetItems, _sheet, _userId);
        }

        private void DeleteSelectedLocationTrialItems(DbContext ctx, List<string> deletedItemIds)
        {
            // The query is deferred and runs in the loop against _filteredItems, which stays
            // unchanged until the reload in UpdateFilteredItems.
            var itemsToBeDeleted = _filteredItems.Where(i => deletedItemIds.Contains(i.ItemId));
            try
            {
                foreach (var itemToBeDeleted in itemsToBeDeleted)
                {
                    var nrOfRowsAffected = ctx.Delete(itemToBeDeleted);
                    // Each delete must affect exactly one row; any other count throws.
                    if (nrOfRowsAffected != 1)
                    {
                        throw new ApplicationException($"DeleteSelectedLocationTrialItems - unexpected numer of rows affected: {nrOfRowsAffected}, expected: 1");
                    }
                }
            }
            catch (DbContextException e)
            {
                Log.Error(m => m("Unable to delete SelectedLocationTrialItem", e));
                throw e;
            }
        }

        private void AddSelectedLocationTrialItems(DbContext ctx, List<string> addedItemIds)
        {
            // Each new row records the current trial, the sheet's location and the stored user id;
            // each insert must affect exactly one row.
            var itemsToBeAdded = addedItemIds.Select(itemId => new SelectedLocationTrialItem { TrialId = _trial.TrialId, LocationId = _sheet.LocationId, UserId = _userId, ItemId = itemId });
            try
            {
                foreach (var itemToBeAdded in itemsToBeAdded)
                {
                    var nrOfRowsAffected = ctx.Insert(itemToBeAdded);
                    if (nrOfRowsAffected != 1)
                    {
                        throw new ApplicationException($"AddSelectedLocationTrialItems - unexpected numer of rows affected: {nrOfRowsAffected}, expected: 1");
                    }
                }
            }
            catch (DbContextException e)
            {
                Log.Error(m => m("Unable to add SelectedLocationTrialItem", e));
                throw e;
            }
        }

        /// <summary>
        /// Returned by create, update and delete: the kind of change, the id to select, the index
        /// in the refined list (-1 when not shown there) and an optional new item count.
        /// </summary>
        public class ListViewSheetItemActionResult
        {
            public string ItemId { get; }

            public int Index { get; }

            public int? UpdatedItemCount { get; }

            public ResultType ActionResultType { get; }

            /// <summary>
            /// Constructor used when the list of ListViewSheetItem is modified. This will reload all values.
            /// </summary>
            /// <param name="resultType"></param>
            /// <param name="itemId"></param>
            /// <param name="index"></param>
            /// <param name="updatedItemCount">New item count. Used to update the main list, as well as the bottom tab panel.</param>
            public ListViewSheetItemActionResult(ResultType resultType, string itemId, int index, int? updatedItemCount=null)
            {
                ActionResultType = resultType;
                ItemId = itemId;
                Index = index;
                UpdatedItemCount = updatedItemCount;
            }

            /// <summary>
            /// Numbered from 1, so the default value 0 matches no member.
            /// </summary>
            public enum ResultType
            {
                New = 1,
                Updated = 2,
                Deleted = 3,
            }
        }
    }
}
