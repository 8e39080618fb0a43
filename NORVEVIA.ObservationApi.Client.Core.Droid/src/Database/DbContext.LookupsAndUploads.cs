/*
 * Runs SQL against the shared SQLite connection for the partial DbContext. It loads a sheet's
 * property definitions with their constraints, looks up property values, value groups, location
 * owners and photos, and selects the records a user still has to upload or synchronise. Most
 * methods hold LockObject for the whole query. ID lists are written into the SQL text as quoted
 * literals by ToSqlStringLiteral, while scalar arguments are bound to ? placeholders in order. The
 * upload queries share one filter: sheets owned by userId whose SynchronisationState is
 * Synchronize or Final.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	public partial class DbContext : IDisposable
	{
		/// <summary>
		/// Returns the properties used by a sheet's item property set or its subitem property set,
		/// each with its constraints attached. Item properties come first, then subitem properties.
		/// Within each block the order follows the sequence in the property set that applies, and
		/// the last item property before the subitems is flagged.
		/// </summary>
		public IEnumerable<SheetPropertyView> GetPropertiesForSheet(string sheetId) {
			lock (LockObject)
			{
				// sheetId is passed seven times, once for each ? in the text: six correlated
				// subselects and the final IN filter. The subitem subselects join on
				// IFNULL(SubitemPropertySetId, PropertySetId), so a sheet with no subitem set
				// reads sequence, read-only and photo flags from its item set. OrderByDescending
				// on the boolean puts true (item properties) before false, and ThenBy then sorts
				// by ItemSequence or SubitemSequence. ToArray materialises the result so the loops
				// below change the same objects that are returned.
				var properties = this._connection.Query<SheetPropertyView>(
					"SELECT   p.PropertyId [PropertyId],   p.Name [Name],   p.PropertyTypeId [PropertyTypeId],   p.IsSingleValueProperty [IsSingleValueProperty],   (SELECT Sequence FROM PropertySetProperty psp INNER JOIN v_Sheet s ON s.PropertySetId = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) ItemSequence,   (SELECT Sequence FROM PropertySetProperty psp INNER JOIN v_Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) SubitemSequence,   (SELECT IsReadOnly FROM PropertySetProperty psp INNER JOIN v_Sheet s ON s.PropertySetId = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) IsReadOnlyItems,   (SELECT PhotosAvailable FROM PropertySetProperty psp INNER JOIN v_Sheet s ON s.PropertySetId = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) PhotosAvailableItems,   (SELECT IsReadOnly FROM PropertySetProperty psp INNER JOIN v_Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) IsReadOnlySubitems,   (SELECT PhotosAvailable FROM PropertySetProperty psp INNER JOIN v_Sheet s ON IFNULL(s.SubitemPropertySetId, s.PropertySetId) = psp.PropertySetId WHERE s.SheetId = ? AND psp.PropertyId = p.PropertyId) PhotosAvailableSubitems,   p.ETag [ETag] FROM Property p WHERE p.PropertyId IN (     SELECT psp.PropertyId     FROM PropertySetProperty psp     INNER JOIN v_Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))     WHERE s.SheetId = ? )",
					sheetId, sheetId, sheetId, sheetId, sheetId, sheetId, sheetId)
					.OrderByDescending(x => x.IsItemProperty)
					.ThenBy(x => x.IsItemProperty ? x.ItemSequence : x.SubitemSequence)
					.ToArray();

				// The constraint strategy is chosen by PropertyTypeId and given this context. Any
				// query it makes runs while LockObject is held. C# lock is re-entrant on the same
				// thread, so a strategy that calls other locked methods of this context does not
				// block.
				foreach (var sheetProperty in properties) {
					var getConstraintsStrategy = this.GetGetPropertyConstraintsStrategy(sheetProperty.PropertyTypeId);
					sheetProperty.Constraints = getConstraintsStrategy.GetPropertyConstraints(this, sheetProperty.PropertyId);
				}

				// mark the last item property that is followed by subitem properties
				for (var index = properties.Length - 1; index >= 1; index--) {
					var current = properties[index];
					var previous = properties[index - 1];
					// Scans from the end for the first spot where a subitem property follows an
					// item property. Given the sort order, this is the boundary between the two
					// blocks. Example: [I1, I2, S1, S2]. At index 3, S2 follows S1 and nothing is
					// marked. At index 2, S1 follows I2, so I2 is marked. If the list has all item
					// or all subitem properties, or fewer than two entries, nothing is marked.
					if (!current.IsItemProperty && previous.IsItemProperty) {
						previous.IsLastItemProperty = true;
						break;
					}
				}

				// The returned value is the array built above, so enumerating it never runs the
				// query again.
				return properties;
			}
		}

		/// <summary>
		/// Runs a caller-supplied query with sheetId as its only bound argument and attaches
		/// constraints the same way GetPropertiesForSheet does. It does no sorting and sets no
		/// last-item flag. sqlite-net returns a List, so the constraints set in the loop stay on
		/// the returned objects.
		/// </summary>
		public IEnumerable<SheetPropertyView> GetPropertiesForSheetImpl(string query, string sheetId)
		{
			var properties = this._connection.Query<SheetPropertyView>(query, sheetId);
			foreach (var sheetProperty in properties) {
				var getConstraintsStrategy = this.GetGetPropertyConstraintsStrategy(sheetProperty.PropertyTypeId);
				sheetProperty.Constraints = getConstraintsStrategy.GetPropertyConstraints(this, sheetProperty.PropertyId);
			}
			return properties;
		}

		#region AddOrUpdateItem

		/// <summary>
		/// Inserts the row unless keySelector already matches a stored row, in which case
		/// Update(item, false) is used and its result returned. SingleOrDefault throws if the key
		/// expression matches more than one row. Insert returns the number of rows added.
		/// </summary>
		public int AddOrUpdateItem<T>(T item, System.Linq.Expressions.Expression<Func<T, bool>> keySelector) where T : class, new()
		{
			lock (LockObject)
			{
				if (this._connection.Table<T>()
					.Where(keySelector)
					.SingleOrDefault() != null)
				{
					return Update(item, false);
				}

				return this._connection.Insert(item);
			}
		}

		#endregion

		#region ItemPropertyValue

		public ItemPropertyValue GetItemPropertyValue(string itemPropertyValueId)
		{
			lock (LockObject)
			{
				// sqlite-net Find returns the first matching row, or null when there is none.
				return this._connection.Find<ItemPropertyValue>(x => x.ItemPropertyValueId == itemPropertyValueId);
			}
		}

		#endregion

		#region LocationPropertyValue

		public LocationPropertyValue GetLocationPropertyValue(string locationPropertyValueId)
		{
			lock (LockObject)
			{
				return this._connection.Find<LocationPropertyValue>(x => x.LocationPropertyValueId == locationPropertyValueId);
			}
		}

		#endregion

		#region PropertyValueGroup

		/// <summary>
		/// Fetches value groups by ID. Each ID is embedded as a quoted literal, so the query has no
		/// bound arguments.
		/// </summary>
		public IEnumerable<PropertyValueGroup> GetPropertyValueGroups(params string[] propertyValueGroupIds)
		{
			lock (LockObject)
			{
				// construct parameter->id mapping (cannot pass arrays as parameter)
				var idParamList = propertyValueGroupIds.Select(pvgId => ToSqlStringLiteral(pvgId)).ToList();
				var idParamStr = string.Join(", ", idParamList);

				var query = @"SELECT pvg.* FROM PropertyValueGroup pvg WHERE pvg.PropertyValueGroupId IN (" + idParamStr + @")";

				IEnumerable<PropertyValueGroup> groups = new List<PropertyValueGroup>();
				// groups starts as an empty list because the log message lambda captures it and
				// counts it when the message is formatted.
				using (LogUtils.TimedDebugLog(Log, x => string.Format("Queried {0} PropertyValueGroups in {1} ms.", groups.Count(), x)))
				{
					groups = this._connection.Query<PropertyValueGroup>(query);
					return groups;
				}
			}
		}

		#endregion

		#region LocationPropertyValue

		/// <summary>
		/// Returns one location's property values for the given property IDs, owned by userId. When
		/// userId is null there are no user-owned rows to match.
		/// </summary>
		public IEnumerable<LocationPropertyValue> GetLocationPropertyValues(string locationId, string userId, params string[] propertyIds)
		{
			lock (LockObject)
			{                
				var idParamList = propertyIds.Select(propertyId => ToSqlStringLiteral(propertyId)).ToList();
				var idParamStr = string.Join(", ", idParamList);

				// Comparing to NULL with = never matches in SQL, so a null userId turns into IS
				// NULL. The userId placeholder is also left out so the placeholder count matches
				// the args built below. Example: a null userId gives args { locationId }, and a
				// non-null one gives { locationId, userId }.
				var query = @"SELECT lpv.* FROM LocationPropertyValue lpv WHERE lpv.LocationId = ? AND lpv.OwnerUserId " + (userId == null ? "IS NULL" : " = ?") + @" AND lpv.PropertyId IN (" + idParamStr + ")";

				var args = userId == null ? new object[] { locationId } : new object[] { locationId, userId };
				return this._connection.Query<LocationPropertyValue>(query, args);
			}
		}

		#endregion

		#region TrialLocationOwner

		/// <summary>
		/// Looks up owners by a list of IDs embedded as literals.
		/// </summary>
		public IEnumerable<LocationOwner> GetLocationOwners(params string[] locationOwnerIds)
		{
			// construct parameter->id mapping (cannot pass arrays as parameter)
			var idParamList = locationOwnerIds.Select(locationOwnerId => ToSqlStringLiteral(locationOwnerId)).ToList();
			var idParamStr = string.Join(", ", idParamList);

			var query = @"SELECT lo.* FROM LocationOwner lo WHERE lo.LocationOwnerId IN (" + idParamStr + ")";

			using (LogUtils.TimedDebugLog(Log, x => string.Format("Queried location ownerss for id array in {0} ms.", x)))
			{
				return this._connection.Query<LocationOwner>(query);
			}
		}

		/// <summary>
		/// Resolves a trial's owners through the TrialLocationOwner link table.
		/// </summary>
		public IEnumerable<LocationOwner> GetLocationOwnersForTrial(string trialId)
		{
			var query = @"SELECT lo.* FROM LocationOwner lo WHERE lo.LocationOwnerId IN ( SELECT tlo.LocationOwnerId FROM TrialLocationOwner tlo WHERE tlo.TrialId = ? )";
			return this._connection.Query<LocationOwner>(query, trialId);
		}

		#endregion

		#region ItemPropertyValue

		/// <summary>
		/// Returns stored values for the given items on the sheet's item and subitem properties. A
		/// value counts if it belongs to the sheet's own value group, or if its property is
		/// single-value, in which case a value from any group qualifies.
		/// </summary>
		public IEnumerable<ItemPropertyValue> GetInitialItemPropertyValues(string sheetId, params string[] itemIds)
		{
			lock (LockObject)
			{
				// construct parameter->id mapping (cannot pass arrays as parameter)
				var idParamList = itemIds.Select(itemId => ToSqlStringLiteral(itemId)).ToList();
				var idParamStr = string.Join(", ", idParamList);

				var query = @"
SELECT pv2.*
FROM ItemPropertyValue pv2
WHERE pv2.ItemPropertyValueId IN (
       SELECT pv.ItemPropertyValueId
       FROM ItemPropertyValue pv
       INNER JOIN PropertySetProperty psp ON (psp.PropertyId = pv.PropertyId)
       INNER JOIN Property p ON (p.PropertyId = psp.PropertyId)
       INNER JOIN v_Sheet s ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))
       WHERE s.SheetId = ?
       AND pv.ItemId IN (" + idParamStr + @")
       AND (pv.PropertyValueGroupId = s.PropertyValueGroupId OR p.IsSingleValueProperty = 1)
       ORDER BY pv.ObservationDateTime DESC )";
				return this._connection.Query<ItemPropertyValue>(query, sheetId, SingleValuePropertyContainerId);
			}
		}

		/// <summary>
		/// The predicate is translated by sqlite-net's Table&lt;T&gt;().Where. ToList runs the
		/// query while the lock is still held. count stays -1 in the log message if the query
		/// throws.
		/// </summary>
		public IEnumerable<ItemPropertyValue> GetItemPropertyValues(System.Linq.Expressions.Expression<Func<ItemPropertyValue, bool>> predicate)
		{
			lock (LockObject)
			{
				var count = -1;
				using (LogUtils.TimedDebugLog(Log, x => string.Format("Queried #{0} property values in {1} ms.", count, x)))
				{
					var res = this._connection.Table<ItemPropertyValue>().Where(predicate).ToList();
					count = res.Count;
					return res;
				}
			}
		}

		#endregion

		#region Upload specific queries

		/// <summary>
		/// Selects new value groups that are referenced by at least one new sheet of the user in
		/// the Synchronize or Final state. The args order (userId, then both states) matches the ?
		/// order.
		/// </summary>
		public List<PropertyValueGroup> GetPropertyValueGroupsToUpload(string userId)
		{
			lock (LockObject)
			{
				var args = new object[] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} property-value-groups (to upload) in {1} ms", num, ms)))
				{
					var res = this._connection.Query<PropertyValueGroup>("SELECT pvg.* FROM [PropertyValueGroup] pvg WHERE pvg.IsNew = 1 AND EXISTS ( SELECT 1 FROM [Sheet] s WHERE s.UserId = ? AND s.SynchronisationState IN (?, ?) AND s.IsNew = 1 AND s.PropertyValueGroupId = pvg.PropertyValueGroupId) ", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects the user's new sheets whose state is Synchronize or Final.
		/// </summary>
		public List<Sheet> GetSheetsToUpload(string userId)
		{
			lock (LockObject)
			{
				var args = new object[] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} sheets (to upload) in {1} ms", num, ms)))
				{
					var res = this._connection.Query<Sheet>("SELECT s.* FROM [Sheet] s WHERE s.UserId = ? AND s.SynchronisationState IN (?, ?) AND s.IsNew = 1 ", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects new locations used by any of the user's sheets in those states. Unlike the sheet
		/// query, the sheet does not have to be new.
		/// </summary>
		public List<Location> GetLocationsToUpload(string userId)
		{
			lock (LockObject)
			{
				var args = new object[] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} locations (to upload) in {1} ms", num, ms)))
				{
					var res = this._connection.Query<Location>("SELECT l.* FROM [Location] l WHERE l.IsNew = 1 AND l.LocationId IN ( SELECT s.LocationId FROM [Sheet] s WHERE s.UserId = ? AND s.SynchronisationState IN (?, ?) )", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects new owners of new locations that appear on the user's Synchronize or Final
		/// sheets. The same args layout as the other upload queries is used.
		/// </summary>
		public List<LocationOwner> GetLocationOwnersToUpload(string userId)
		{
			lock (LockObject)
			{
				var args = new object[] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} locations (to upload) in {1} ms", num, ms)))
				{
					var res = this._connection.Query<LocationOwner>("SELECT lo.* FROM [LocationOwner] lo WHERE lo.IsNew = 1 AND lo.LocationOwnerId in (SELECT l.LocationOwnerId FROM [Location] l WHERE l.IsNew = 1 AND l.LocationId IN ( SELECT s.LocationId FROM [Sheet] s WHERE s.UserId = ? AND s.SynchronisationState IN (?, ?) ))", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects new top-level items (ParentItemId IS NULL) that appear through v_SheetItem on
		/// the user's Synchronize or Final sheets. IsNew is checked both inside the subquery and on
		/// the outer row.
		/// </summary>
		public List<Item> GetItemsToUpload(string userId)
		{
			lock (LockObject)
			{
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} items (to upload) in {1} ms", num, ms)))
				{
					var args = new object [] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
					var res = this._connection.Query<Item> ("SELECT i.* FROM [Item] i WHERE i.ItemId IN (       SELECT i2.ItemId       FROM [Item] i2       INNER JOIN [v_SheetItem] si ON si.ItemId = i2.ItemId       INNER JOIN [Sheet] s ON s.SheetId = si.SheetId       WHERE s.UserId = ?       AND s.SynchronisationState IN (?, ?)       AND i2.IsNew = 1 ) AND i.IsNew = 1 AND i.ParentItemId IS NULL", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Same selection as GetItemsToUpload, but it keeps only subitems, meaning rows with a
		/// ParentItemId.
		/// </summary>
		public List<Item> GetSubitemsToUpload(string userId)
		{
			lock (LockObject)
			{
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} subitems (to upload) in {1} ms", num, ms)))
				{
					var args = new object[] { userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
					var res = this._connection.Query<Item>("SELECT i.* FROM [Item] i WHERE i.ItemId IN (       SELECT i2.ItemId       FROM [Item] i2       INNER JOIN [v_SheetItem] si ON si.ItemId = i2.ItemId       INNER JOIN [Sheet] s ON s.SheetId = si.SheetId       WHERE s.UserId = ?       AND s.SynchronisationState IN (?, ?)       AND i2.IsNew = 1 ) AND i.IsNew = 1 AND i.ParentItemId IS NOT NULL", args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects new, changed or deleted item values whose item and value group are no longer
		/// new. The value must also sit on a property and item of one of the user's Synchronize or
		/// Final sheets, matched by that sheet's value group unless the property is single-value.
		/// Values whose item has any ItemError row are left out.
		/// </summary>
		public List<ItemPropertyValue> GetItemPropertyValuesToSynchronize(string userId)
		{
			lock (LockObject)
			{
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} property values (to synchronize) in {1} ms", num, ms)))
				{
					var query = "SELECT pv.* FROM [ItemPropertyValue] pv INNER JOIN [Item] i ON (i.ItemId = pv.ItemId AND i.IsNew = 0) INNER JOIN [PropertyValueGroup] pvg ON (pvg.PropertyValueGroupId = pv.PropertyValueGroupId AND pvg.IsNew = 0) WHERE (pv.IsNew OR pv.IsChanged OR pv.IsDeleted) AND EXISTS (       SELECT *       FROM [v_Sheet] s       INNER JOIN [PropertySetProperty] psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))       INNER JOIN [Property] p ON (p.PropertyId = psp.PropertyId)       INNER JOIN [v_SheetItem] si ON (si.SheetId = s.SheetId)       WHERE s.UserId = ?       AND (s.PropertyValueGroupId = pv.PropertyValueGroupId OR p.IsSingleValueProperty = 1)       AND s.SynchronisationState IN (?, ?)       AND psp.PropertyId = pv.PropertyId       AND si.ItemId = pv.ItemId ) AND NOT EXISTS (       SELECT *       FROM [ItemError] ie       WHERE ie.ItemId = i.ItemId ) ";
					var args = new object [] {userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final};
					var res = this._connection.Query<ItemPropertyValue>(query, args);
					num = res.Count;
					return res;
				}
			}
		}

		public List<LocationPropertyValue> GetLocationPropertyValuesToSynchronize(string userId)
		{
			// The app setting is read before taking LockObject. The result decides whether the
			// query is narrowed to one owner.
			var propertiesAreUserOwned = GetLocationPropertyValuesAreUserOwnedAppSetting();

			lock (LockObject)
			{
				var num = -1;
				using (LogUtils.TimedDebugLog(Log, ms => string.Format("queried #{0} location property values (to synchronize) in {1} ms", num, ms)))
				{
					var query = @"SELECT lpv.* FROM [LocationPropertyValue] lpv WHERE (lpv.IsNew OR lpv.IsChanged OR lpv.IsDeleted) AND lpv.LocationId IN (SELECT l.LocationId FROM Location l WHERE l.IsNew = 0 )";
					var args = new object[0];
					if (propertiesAreUserOwned)
					{
						// When location values are user-owned, only the user's rows are sent, and
						// a null userId is bound as an empty string. Otherwise the query has no
						// placeholders and an empty args array is passed.
						query += @" AND lpv.OwnerUserId = ?";
						args = new object[] { userId ?? string.Empty };
					}

					var res = this._connection.Query<LocationPropertyValue>(query, args);
					num = res.Count;
					return res;
				}
			}
		}

		/// <summary>
		/// Selects photo links flagged PhotoNeedsToBeUploaded for photos owned by the user whose
		/// item and value group are no longer new. The link must belong to a property and item on
		/// one of the user's Synchronize or Final sheets. Inside the EXISTS subquery the alias p
		/// names Property, not the outer Photo.
		/// </summary>
		public List<ItemPropertyPhoto> GetItemPropertyPhotosToSynchronize(string userId)
		{
			lock (LockObject)
			{
				var query = @"SELECT ipp.* FROM [ItemPropertyPhoto] ipp INNER JOIN [Photo] p on (p.PhotoId = ipp.PhotoId) INNER JOIN [Item] i on (i.ItemId = ipp.ItemId AND i.IsNew = 0) INNER JOIN [PropertyValueGroup] pvg ON (pvg.PropertyValueGroupId = ipp.PropertyValueGroupId AND pvg.IsNew = 0) WHERE p.UserId = ? AND ipp.PhotoNeedsToBeUploaded = 1 AND EXISTS (       SELECT *       FROM [v_Sheet] s       INNER JOIN [PropertySetProperty] psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))       INNER JOIN [Property] p ON (p.PropertyId = psp.PropertyId)       INNER JOIN [v_SheetItem] si ON (si.SheetId = s.SheetId)       WHERE s.UserId = ?       AND s.SynchronisationState IN (?, ?)       AND psp.PropertyId = ipp.PropertyId       AND si.ItemId = ipp.ItemId       AND (s.PropertyValueGroupId = ipp.PropertyValueGroupId OR p.IsSingleValueProperty = 1) ) ";
				// userId is bound twice, first for the photo owner and then for the sheet owner,
				// followed by the two states.
				var args = new object[] { userId, userId, SheetSynchronisationState.Synchronize, SheetSynchronisationState.Final };
				return this._connection.Query<ItemPropertyPhoto>(query, args);
			}
		}

		/// <summary>
		/// Returns the user's non-new sheets in the Final state that have no item value with an
		/// ItemPropertyValueError and no photo in the sheet's value group still waiting to be
		/// uploaded.
		/// </summary>
		public List<Sheet> GetSheetsToMarkAsFinal(string userId)
		{
			lock (LockObject)
			{
				var query = "select s1.* from Sheet s1 where s1.UserId = ? and s1.SynchronisationState = ? and s1.IsNew = 0 and not exists (  select *   from v_Sheet s   inner join v_SheetItem si on (si.SheetId = s.SheetId)   inner join PropertySetProperty psp on (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId))   inner join ItemPropertyValue pv on (pv.ItemId = si.ItemId and pv.PropertyId = psp.PropertyId)   inner join ItemPropertyValueError pve on (pve.ItemPropertyValueId = pv.ItemPropertyValueId)   where s.SheetId = s1.SheetId )and not exists (  select *   from v_Sheet s2   inner join v_SheetItem si on (si.SheetId = s2.SheetId)   inner join PropertySetProperty psp on (psp.PropertySetId IN (s2.PropertySetId, s2.SubitemPropertySetId))   inner join ItemPropertyPhoto ipp on (ipp.ItemId = si.ItemId and ipp.PropertyId = psp.PropertyId and ipp.PropertyValueGroupId = s2.PropertyValueGroupId and ipp.PhotoNeedsToBeUploaded = 1)   where s2.SheetId = s1.SheetId )";
				var args = new object[] { userId, SheetSynchronisationState.Final };
				return this._connection.Query<Sheet>(query, args);
			}
		}

		#endregion

		/// <summary>
		/// Returns the photos attached to one item and property, either in the given value group or
		/// in any group when the property is single-value.
		/// </summary>
		public List<Photo> GetItemPropertyPhotoForItem(string itemId, string propertyId, string propertyValueGroupId)
		{
			lock (LockObject)
			{
				var query = @"SELECT p.* FROM Photo p INNER JOIN ItemPropertyPhoto ipp ON (ipp.PhotoId = p.PhotoId) INNER JOIN Property prop ON (prop.PropertyId = ipp.PropertyId) WHERE ipp.ItemId = ? AND ipp.PropertyId = ? AND (ipp.PropertyValueGroupId = ? OR prop.IsSingleValueProperty = 1) ";
				return this._connection.Query<Photo>(query, itemId, propertyId, propertyValueGroupId);
			}
		}

		/// <summary>
		/// Like GetItemPropertyPhotoForItem, but it returns the link rows for every item rather
		/// than the photos of one item.
		/// </summary>
		public List<ItemPropertyPhoto> GetItemPropertyPhotosForProperty(string propertyId, string propertyValueGroupId)
		{
			lock (LockObject)
			{
				var query = @"SELECT ipp.* FROM ItemPropertyPhoto ipp INNER JOIN Property p ON (p.PropertyId = ipp.PropertyId) WHERE ipp.PropertyId = ? AND (ipp.PropertyValueGroupId = ? OR p.IsSingleValueProperty = 1) ";
				return this._connection.Query<ItemPropertyPhoto>(query, propertyId, propertyValueGroupId);
			}
		}

		#region Helper

		private static string ToSqlStringLiteral(string value)
		{
			// Wraps the value in single quotes and doubles any embedded quote so it stays one SQL
			// string literal. null becomes an empty literal. Example: ab'c becomes 'ab''c'.
			return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
		}

		private IEnumerable<string> GetPrimaryKeyColumnNamesFromTableInfo(string tableName)
		{
			var queryPragmaTableInfo = @"PRAGMA table_info([" + tableName + @"])";
			return this._connection.CreateCommand(queryPragmaTableInfo).ExecuteQuery<PragmaTableInfo>()
				.Where(x => x.pk > 0)
				.OrderBy(x => x.pk)
				.Select(x => x.name)
				.ToArray();
		}

		/// <summary>
		/// Splits a mapped type's columns into primary key columns, in database key order, and all
		/// other columns. The result is cached per type in _primaryKeyColumnMappings.
		/// </summary>
		private PrimaryKeyColumnMap GetPrimaryKeyColumnNames(Type objType)
		{
			PrimaryKeyColumnMap pkColMap;
			if (this._primaryKeyColumnMappings.TryGetValue(objType, out pkColMap))
			{
				// found cached primary key column mapping
				return pkColMap;
			}

			// get mapping of C# type to DB table
			var tableMapping = this._connection.GetMapping(objType);

			// get primary key column names from DB table
			var primaryKeyColumnNames = GetPrimaryKeyColumnNamesFromTableInfo(tableMapping.TableName).ToArray();

			// get the remaining columns
			var remainingColumns =
				tableMapping.Columns.Where(
					column => primaryKeyColumnNames.All(x => x != column.Name)).ToArray();

			// create mapping
			pkColMap = new PrimaryKeyColumnMap(
				primaryKeyColumnNames.Select(
					columnName => tableMapping.Columns.Single(c => c.Name == columnName)).ToArray(),
				remainingColumns);

			// cache
			this._primaryKeyColumnMappings.Add(objType, pkColMap);

			// The result is cached only after a cache miss, so Add never sees a type that is
			// already stored. Single throws if a key column reported by the database has no mapped
			// column with the same name.
			return pkColMap;
		}

		#endregion
	}
}
