/*
 * Writes item and location property values to SQLite and rewrites local ids once the server
 * assigns its own ids. The Update*Impl methods bind a value's fields onto a statement prepared by
 * the caller, through the Bind*ToStatement helpers and BindValueColumns, then step and reset it.
 * When the step hits a constraint, they check each referenced row. The Begin/EndProcess pairs
 * first record, per user, the ids of values with no local changes in a temp table, and later
 * delete the values still listed there. The id-mapping methods run under LockObject, rename a key
 * and clear IsNew. A property value group whose new id already exists is merged instead. Values
 * are validated against a strategy looked up by their property's type id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using JetBrains.Annotations;
using SQLite;
using static SQLite.SQLite3;
using SQLitePCL;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public partial class DbContext:IDisposable
	{
        #region private fields

        /// <summary>
        /// Binds all fields of the value and then its id, executes the prepared statement once and
        /// returns the raw SQLite result code instead of throwing. With 19 field placeholders, the
        /// id is bound as parameter 20, so the statement's SQL must end with the id placeholder.
        /// </summary>
        private SQLite.SQLite3.Result UpdateItemPropertyValueImpl(sqlite3_stmt updateStatement, ItemPropertyValue propertyValue)
        {
            // SQLite parameter indexes are 1-based, so the counter starts at 0 and every bind
            // pre-increments it.
            int i = 0;

            i = BindItemPropertyValueToStatement(propertyValue, updateStatement, i);
            BindText(updateStatement, ++i, propertyValue.ItemPropertyValueId, -1, new IntPtr());

            var ipvUpdateResult = Step(updateStatement);
            // Reset runs before the constraint checks, so the statement is ready for the next
            // value whatever those checks do. Every parameter is rebound on each call, so stale
            // bindings are never reused.
            Reset(updateStatement);

            // A constraint result is followed by an existence check on each row this value
            // references: item, group, property and user.
            if (ipvUpdateResult == Result.Constraint)
            {
                AssertEntityExists<Item>(x => x.ItemId == propertyValue.ItemId, propertyValue.ItemId);
                AssertEntityExists<PropertyValueGroup>(x => x.PropertyValueGroupId == propertyValue.PropertyValueGroupId, propertyValue.PropertyValueGroupId);
                AssertEntityExists<Property>(x => x.PropertyId == propertyValue.PropertyId, propertyValue.PropertyId);
                AssertEntityExists<User>(x => x.UserId == propertyValue.UserId, propertyValue.UserId);
            }

            return ipvUpdateResult;
        }

        /// <summary>
        /// Same flow as UpdateItemPropertyValueImpl, for location values. The id is bound after the
        /// 19 field parameters, as parameter 20.
        /// </summary>
        private SQLite.SQLite3.Result UpdateLocationPropertyValueImpl(sqlite3_stmt updateStatement, LocationPropertyValue locationPropertyValue)
        {
            int i = 0;

            i = BindLocationPropertyValueToStatement(locationPropertyValue, updateStatement, i);
            BindText(updateStatement, ++i, locationPropertyValue.LocationPropertyValueId, -1, new IntPtr());

            var lpvUpdateResult = Step(updateStatement);
            Reset(updateStatement);

            // Location values reference a user twice, once as author and once as owner, so both
            // ids are checked against the User table.
            if (lpvUpdateResult == Result.Constraint)
            {
                AssertEntityExists<Location>(x => x.LocationId == locationPropertyValue.LocationId, locationPropertyValue.LocationId);
                AssertEntityExists<Property>(x => x.PropertyId == locationPropertyValue.PropertyId, locationPropertyValue.PropertyId);
                AssertEntityExists<User>(x => x.UserId == locationPropertyValue.UserId, locationPropertyValue.UserId);
                AssertEntityExists<User>(x => x.UserId == locationPropertyValue.OwnerUserId, locationPropertyValue.OwnerUserId);
            }

            return lpvUpdateResult;
        }

        /// <summary>
        /// Binds 10 item-specific columns followed by the 9 shared value columns, starting after
        /// index i, and returns the last index used. The order must match the placeholder order of
        /// the statement passed in.
        /// </summary>
        private static int BindItemPropertyValueToStatement(ItemPropertyValue pv, sqlite3_stmt stmt, int i)
        {
            BindText(stmt, ++i, pv.ItemId, -1, new IntPtr());
            BindText(stmt, ++i, pv.PropertyId, -1, new IntPtr());
            BindText(stmt, ++i, pv.UserId, -1, new IntPtr());
            // A value with no group is stored under SingleValuePropertyContainerId, so the group
            // column is never bound as NULL.
            BindText(stmt, ++i, pv.PropertyValueGroupId ?? SingleValuePropertyContainerId, -1, new IntPtr());
            // Observation time is stored as DateTime ticks, 100-nanosecond units since 0001-01-01.
            // Kind and offset are not stored.
            BindInt64(stmt, ++i, pv.ObservationDateTime.Ticks);
            // The three change flags are bound as the text "1" or "0", while the Boolean value
            // column below uses integers.
            BindText(stmt, ++i, pv.IsNew ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.IsChanged ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.IsDeleted ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.OriginalValueJson, -1, new IntPtr());
            BindText(stmt, ++i, pv.ETag, -1, new IntPtr());
            i = BindValueColumns(pv, stmt, i);
            return i;
        }

        /// <summary>
        /// Location counterpart of BindItemPropertyValueToStatement: 10 location columns, with the
        /// owner id in place of the group id, then the 9 value columns.
        /// </summary>
        private static int BindLocationPropertyValueToStatement(LocationPropertyValue pv, sqlite3_stmt stmt, int i)
        {
            BindText(stmt, ++i, pv.LocationId, -1, new IntPtr());
            BindText(stmt, ++i, pv.PropertyId, -1, new IntPtr());
            BindText(stmt, ++i, pv.UserId, -1, new IntPtr());
            BindText(stmt, ++i, pv.OwnerUserId, -1, new IntPtr());
            BindInt64(stmt, ++i, pv.ObservationDateTime.Ticks);
            BindText(stmt, ++i, pv.IsNew ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.IsChanged ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.IsDeleted ? "1" : "0", -1, new IntPtr());
            BindText(stmt, ++i, pv.OriginalValueJson, -1, new IntPtr());
            BindText(stmt, ++i, pv.ETag, -1, new IntPtr());
            i = BindValueColumns(pv, stmt, i);
            return i;
        }

        /// <summary>
        /// Binds exactly 9 parameters whatever the value holds, with NULL for each absent part. The
        /// index therefore always advances by 9, and later placeholders stay aligned. For example,
        /// a value with only String set binds NULL, text, then 7 NULLs.
        /// </summary>
        private static int BindValueColumns(ValueContainer pv, sqlite3_stmt stmt, int i)
        {
            if (pv.Integer.HasValue)
                BindInt(stmt, ++i, pv.Integer.Value);
            else
                BindNull(stmt, ++i);

            if (pv.String != null)
                BindText(stmt, ++i, pv.String, -1, new IntPtr());
            else
                BindNull(stmt, ++i);

            if (pv.Decimal.HasValue)
            {
                //http://stackoverflow.com/questions/21346139/sqlite-and-decimal-numbers-precision
                double doubleValue = (double)pv.Decimal.Value;
                // SQLite has no decimal type. Decimals are stored as REAL, so digits beyond double
                // precision (about 15–17 significant digits) are rounded.
                BindDouble(stmt, ++i, doubleValue);
            }
            else
                BindNull(stmt, ++i);

            if (pv.Datetime.HasValue)
                BindInt64(stmt, ++i, pv.Datetime.Value.Ticks);
            else
                BindNull(stmt, ++i);

            if (pv.Latitude.HasValue)
                BindDouble(stmt, ++i, pv.Latitude.Value);
            else
                BindNull(stmt, ++i);

            if (pv.Longitude.HasValue)
                BindDouble(stmt, ++i, pv.Longitude.Value);
            else
                BindNull(stmt, ++i);

            if (pv.CodeTableValueId != null)
                BindText(stmt, ++i, pv.CodeTableValueId, -1, new IntPtr());
            else
                BindNull(stmt, ++i);

            // Booleans are stored as 1 or 0 integers, unlike the text change flags bound by the
            // callers.
            if (pv.Boolean.HasValue)
                BindInt(stmt, ++i, pv.Boolean.Value ? 1 : 0);
            else
                BindNull(stmt, ++i);

            // Discriminator is bound last, as the 9th value column.
            if (pv.Discriminator != null)
                BindText(stmt, ++i, pv.Discriminator, -1, new IntPtr());
            else
                BindNull(stmt, ++i);
            return i;
        }

		/// <summary>
		/// Records, tagged with userId, the id of every location value that is neither new nor
		/// changed. Rows marked IsDeleted are not excluded. Returns the number of ids inserted.
		/// EndProcessLocationPropertyValues later deletes whatever is still listed for that user.
		/// </summary>
		public int BeginProcessLocationPropertyValues(string userId)
		{
			return _connection.Execute(
				"INSERT INTO ProcessLocationPropertyValueTempTable " +
				"SELECT " +
					"? " +
					", lpv.LocationPropertyValueId " +
				"FROM LocationPropertyValue lpv " +
				"WHERE NOT lpv.IsNew " +
					"AND NOT lpv.IsChanged", userId);
		}

		/// <summary>
		/// Like BeginProcessLocationPropertyValues, but only for item values reachable through one
		/// of the user's sheets. The user id is passed twice because the query has two
		/// placeholders: the tag column and the sheet owner filter.
		/// </summary>
		public int BeginProcessPropertyValues(string userId)
		{
			return _connection.Execute(
                    "INSERT INTO ProcessItemPropertyValueTempTable " +
					"SELECT " +
                    "? " + //userId
					", pv.ItemPropertyValueId " +
					"FROM ItemPropertyValue pv " +
					"WHERE NOT pv.IsNew " +
                    "AND NOT pv.IsChanged "+
					"AND EXISTS ( "+
						"SELECT * "+
						"FROM v_Sheet s "+
						"INNER JOIN PropertySetProperty psp ON (psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)) "+
						"INNER JOIN Property p ON (p.PropertyId = psp.PropertyId) "+
						"INNER JOIN v_SheetItem si ON (si.SheetId = s.SheetId) "+
						"WHERE "+
							"s.UserId = ? AND "+    //userId
							"(s.PropertyValueGroupId = pv.PropertyValueGroupId OR p.IsSingleValueProperty = 1) AND "+
							"si.ItemId = pv.ItemId AND "+
							"psp.PropertyId = pv.PropertyId "+
					")", userId, userId);
		}


		/// <summary>
		/// Deletes every item value still listed in the temp table for userId, then clears that
		/// user's temp rows. Each step wraps failures in DbContextException. If the first delete
		/// fails, the temp rows are left in place.
		/// </summary>
		private void EndProcessPropertyValues(string userId)
		{
			int rowsAffected;

			try
			{
				rowsAffected = _connection.Execute(
					"delete from ItemPropertyValue " +
					"where ItemPropertyValueId in (" +
						"select x.ItemPropertyValueId " +
						"from ProcessItemPropertyValueTempTable x " +
						"where x.UserId = ?)", userId);
					Log.Debug(m => m("deleted # {0} property values", rowsAffected));
			}
			catch (Exception ex)
			{
				Log.Error(m => m("unable to delete property values"), ex);
				throw new DbContextException("unable to delete property values", ex);
			}

			try
			{
				// Temp rows are removed only after the value delete succeeded. Rows of other users
				// are untouched.
				rowsAffected = _connection.Execute(
					"delete from ProcessItemPropertyValueTempTable " +
					"where UserId = ?", userId);
					Log.Debug(m => m("deleted process property value temp table", rowsAffected));
			}
			catch (Exception ex)
			{
				Log.Error(m => m("unable to delete process property value temp table"), ex);
				throw new DbContextException("unable to delete process property value temp table", ex);
			}
		}

		/// <summary>
		/// Location counterpart of EndProcessPropertyValues, with the same two-step order and error
		/// handling.
		/// </summary>
		private void EndProcessLocationPropertyValues(string userId)
		{
			int rowsAffected;

			try
			{
				rowsAffected = _connection.Execute(
					"delete from LocationPropertyValue " +
					"where LocationPropertyValueId in (" +
						"select x.LocationPropertyValueId " +
						"from ProcessLocationPropertyValueTempTable x " +
						"where x.UserId = ?)", userId);
					Log.Debug(m => m("deleted # {0} location property values", rowsAffected));
			}
			catch (Exception ex)
			{
				Log.Error(m => m("unable to delete location property values"), ex);
				throw new DbContextException("unable to delete location property values", ex);
			}

			try
			{
				rowsAffected = _connection.Execute(
					"delete from ProcessLocationPropertyValueTempTable " +
					"where UserId = ?", userId);
					Log.Debug(m => m("deleted process location property value temp table", rowsAffected));
			}
			catch (Exception ex)
			{
				Log.Error(m => m("unable to delete process property value temp table"), ex);
				throw new DbContextException("unable to delete process location property value temp table", ex);
			}
		}

        /// <summary>
        /// Reads the property's type id and asks its strategy whether the value fits. A missing
        /// property or an empty type id throws ApplicationException. An unknown type id throws
        /// InvalidOperationException from GetGetValueStrategy. An empty container skips the
        /// strategy check, so clearing a value is always accepted.
        /// </summary>
        private void ValidateValueContainer(ValueContainer valueContainer, string propertyId)
        {
            var propertyTypeId = _connection.ExecuteScalar<string>("SELECT [PropertyTypeId] FROM [Property] WHERE [PropertyId] = ?", propertyId);

            if (string.IsNullOrEmpty(propertyTypeId))
                throw new ApplicationException("invalid property type id (empty)");

            var strategy = GetGetValueStrategy(propertyTypeId);

            if (!valueContainer.IsEmpty && !strategy.IsValidValue(valueContainer))
            {
                throw new InvalidOperationException(
                    $"invalid property value (property type '{propertyTypeId}' / value discriminator '{valueContainer.Discriminator}' mismatch)");
            }
        }

        /// <summary>
        /// Looks the type id up in the lazily built strategy map. It is virtual, so subclasses can
        /// supply other strategies. Unknown ids throw rather than returning null.
        /// </summary>
        protected virtual IGetValueStrategy GetGetValueStrategy(string propertyTypeId)
        {
            return _lazyValueStrategyMap.Value.TryGetValue(propertyTypeId, out var result)
                ? result
                : throw new InvalidOperationException($"invalid propertytype id: '{propertyTypeId}'");
        }

        /// <summary>
        /// Same lookup-or-throw pattern, against the property constraints strategy map.
        /// </summary>
        protected virtual IGetPropertyConstraintsStrategy GetGetPropertyConstraintsStrategy(string propertyTypeId)
        {
            return _lazyPropertyConstraintsStrategyMap.Value.TryGetValue(propertyTypeId, out var result)
                ? result : throw new InvalidOperationException($"invalid propertytype id: '{propertyTypeId}'");
        }

        #endregion

        /// <summary>
        /// Equal ids return 0 with no write. When no group with the new id exists, the old row is
        /// renamed and marked not new, and the count of rows updated is returned (0 if the old id
        /// is absent). When the new id already exists, the two groups are merged and 0 is returned,
        /// so the result does not show that a merge happened.
        /// </summary>
        public int UpdatePropertyValueGroupFromIdMapping(string oldPropertyValueGroupId, string newPropertyValueGroupId)
        {
            if (oldPropertyValueGroupId == newPropertyValueGroupId)
                return 0;
            lock (LockObject)
            {
                var newPvg = Find<PropertyValueGroup>(x => x.PropertyValueGroupId == newPropertyValueGroupId);
                if (newPvg != null)
                {
                    Log.Error(f => f(
                        "PROPERTYVALUEGROUP MERGE STARTED: Update pvg id " + oldPropertyValueGroupId + ", to pvg id " +
                        newPropertyValueGroupId));

                    MergePropertyValuesToNewPropertyValueGroup(oldPropertyValueGroupId, newPropertyValueGroupId);
                    return 0;
                }

                return _connection.Execute(
                    "UPDATE [PropertyValueGroup] SET " +
                    "  PropertyValueGroupId = ?" +
                    ", IsNew = 0" +
                    " WHERE PropertyValueGroupId = ? ",
                    newPropertyValueGroupId, oldPropertyValueGroupId);
            }
        }

        /// <summary>
        /// Moves or drops each value of the old group against its counterpart (same item and
        /// property) in the new group. It then repoints sheets, photos, the photo temp table and
        /// SheetItemWithLocalChanges to the new id, deletes the old group and clears IsNew on the
        /// new one. It takes no lock itself; the caller above holds LockObject.
        /// </summary>
        public void MergePropertyValuesToNewPropertyValueGroup(string oldPropertyValueGroupId,
            string newPropertyValueGroupId)
        {
            var oldPropertyValues = GetItems<ItemPropertyValue>(i =>
                i.PropertyValueGroupId == oldPropertyValueGroupId);
            var newPropertyValues = GetItems<ItemPropertyValue>(i =>
                i.PropertyValueGroupId == newPropertyValueGroupId);


            // Ids of old-group values to move into the new group.
            var updatednpv = new List<string>();
            // Ids of values, from either group, to delete before the move.
            var nameLookupIpvIdsToDelete = new List<string>();
            foreach (var propertyValue in oldPropertyValues)
            {
                var newPropertyValue = newPropertyValues.FirstOrDefault(pv =>
                    pv.ItemId == propertyValue.ItemId && pv.PropertyId == propertyValue.PropertyId);
                // No counterpart in the new group, so the old value is simply moved.
                if (newPropertyValue == null)
                {
                    updatednpv.Add(propertyValue.ItemPropertyValueId);
                    continue;
                }

                var itemHasLocalChanges = propertyValue.IsNew || propertyValue.IsChanged || propertyValue.IsDeleted;
                var newItemHasLocalChanges =
                    newPropertyValue.IsNew || newPropertyValue.IsChanged || newPropertyValue.IsDeleted;

                // Only the old value has unsent local changes. It replaces the new group's value,
                // so those changes are kept.
                if (itemHasLocalChanges && !newItemHasLocalChanges)
                {
                    //CHANGE id
                    updatednpv.Add(propertyValue.ItemPropertyValueId);
                    nameLookupIpvIdsToDelete.Add(newPropertyValue.ItemPropertyValueId);
                    continue;
                }

                // Only the new group's value has local changes, so it is kept and the old value is
                // dropped.
                if (!itemHasLocalChanges && newItemHasLocalChanges)
                {
                    //DO NOT CHANGE id
                    nameLookupIpvIdsToDelete.Add(propertyValue.ItemPropertyValueId);
                    continue;
                }

                // When both or neither side has local changes, the later observation wins. On
                // equal times the value already in the new group is kept.
                if (propertyValue.ObservationDateTime > newPropertyValue.ObservationDateTime)
                {
                    //CHANGE id
                    updatednpv.Add(propertyValue.ItemPropertyValueId);
                    nameLookupIpvIdsToDelete.Add(newPropertyValue.ItemPropertyValueId);
                    continue;
                }

                if (newPropertyValue.ObservationDateTime >= propertyValue.ObservationDateTime)
                {
                    //DO NOT CHANGE id
                    nameLookupIpvIdsToDelete.Add(propertyValue.ItemPropertyValueId);
                }
            }

            // Deletes run before the move. Otherwise an old value and its counterpart would both
            // sit in the new group for the same item and property.
            if (nameLookupIpvIdsToDelete.Any())
            {
                // One "?" per id, so three ids give "IN (?, ?, ?)" and the ids are passed as
                // parameters, not spliced into the SQL.
                var nameLookupIpvIdsToDeleteList = nameLookupIpvIdsToDelete.Select(ipvId => "?").ToList();

                var nameLookupIpvIdsToDeleteString = string.Join(", ", nameLookupIpvIdsToDeleteList);

                // it's fine to delete property values with local changes
                var deleteQuery = "DELETE FROM [ItemPropertyValue]" +
                                  " WHERE ItemPropertyValueId IN (" + nameLookupIpvIdsToDeleteString + ")";
                var rowsAffectedDelete = _connection.Execute(deleteQuery, nameLookupIpvIdsToDelete.Cast<object>().ToArray());
                Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - deleted {rowsAffectedDelete} item propertyvalues"));
            }

            if (updatednpv.Any())
            {
                var updatednpvList = updatednpv.Select(ipvId => "?").ToList();

                var updatednpvString = string.Join(", ", updatednpvList);

                var updateQuery = "UPDATE [ItemPropertyValue] SET PropertyValueGroupId = ?" +
                                  " WHERE ItemPropertyValueId IN (" + updatednpvString + ")";
                // The group id goes first because its placeholder in SET precedes the IN list.
                var rowsAffectedUpdate = _connection.Execute(updateQuery,
                    new object[] { newPropertyValueGroupId }.Concat(updatednpv.Cast<object>()).ToArray());
                Log.Info(f =>f($"MergePropertyValuesToNewPropertyValueGroup - updated {rowsAffectedUpdate} item propertyvalues to PVG id {newPropertyValueGroupId}"));
            }

            /*
             Update Sheet table to new pvg id
            */
            var nrOfRowsAffectedSheets = _connection.Execute(
                "UPDATE [Sheet] SET" +
                "  PropertyValueGroupId = ? " +
                " WHERE PropertyValueGroupId = ? ",
                newPropertyValueGroupId, oldPropertyValueGroupId);
            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - updated {nrOfRowsAffectedSheets} sheets to new pvg id"));

            /*
             Update ItemPropertyPhoto table to new pvg id
            */
            var nrOfRowsAffectedItemPropertyPhotos = _connection.Execute(
                "UPDATE [ItemPropertyPhoto] SET" +
                "  PropertyValueGroupId = ? " +
                " WHERE PropertyValueGroupId = ? ",
                newPropertyValueGroupId, oldPropertyValueGroupId);
            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - updated {nrOfRowsAffectedItemPropertyPhotos} ItemPropertyPhotos to new pvg id"));

            /*
             Update ProcessItemPropertyPhotoTempTable table to new pvg id
            */
            var nrOfRowsAffectedUpdateTempTable = _connection.Execute(
                "UPDATE [ProcessItemPropertyPhotoTempTable] SET" +
                "  PropertyValueGroupId = ? " +
                " WHERE PropertyValueGroupId = ? ",
                newPropertyValueGroupId, oldPropertyValueGroupId);
            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - updated {nrOfRowsAffectedUpdateTempTable} ProcessItemPropertyPhotoTempTable rows to new pvg id"));


            /*
             Update SheetItemWithLocalChanges table to new pvg id
            */
            var nrOfRowsAffectedUpdateSheetItemLocalChanges = _connection.Execute(
                "UPDATE [SheetItemWithLocalChanges] SET" +
                "  PropertyValueGroupId = ? " +
                " WHERE PropertyValueGroupId = ? ",
                newPropertyValueGroupId, oldPropertyValueGroupId);
            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - updated {nrOfRowsAffectedUpdateSheetItemLocalChanges} SheetItemWithLocalChanges rows to new pvg id"));


            /*
            Delete old PropertyValueGroup
           */
            const string updatePVGSql =
                  "DELETE FROM [PropertyValueGroup]" +
                  " WHERE PropertyValueGroupId = ? ";

            // Runs after every reference has been repointed, so no updated table still points at
            // the old group.
            var rowsAffectedDeletePvg = _connection.Execute(updatePVGSql,oldPropertyValueGroupId);

            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - deleted old propertyvaluegroup, rows affected: {rowsAffectedDeletePvg}"));


            const string sql =
                "UPDATE [PropertyValueGroup] SET" +
                "  IsNew = 0" +
                " WHERE PropertyValueGroupId = ? ";

            // The merged group now matches a server group, so it is no longer marked new.
            _connection.Execute(sql, newPropertyValueGroupId);
            Log.Info(f => f($"MergePropertyValuesToNewPropertyValueGroup - set new propertyvaluegroup IsNew to false, rows affected: {rowsAffectedDeletePvg}"));

        }

        /// <summary>
        /// Renames a sheet's key to the server id and marks it not new. Equal ids return 0 without
        /// writing. Returns the number of rows updated.
        /// </summary>
        public int UpdateSheetFromIdMapping(string oldSheetId, string newSheetId)
        {
            if (oldSheetId == newSheetId)
                return 0;

            lock (LockObject)
				return _connection.Execute("UPDATE [Sheet] SET " +
					"  SheetId = ?" +
					", IsNew = 0 " +
					"WHERE SheetId = ? ",
					newSheetId, oldSheetId);
        }

        /// <summary>
        /// Same rename-and-clear-IsNew pattern for Item rows.
        /// </summary>
        public int UpdateItemFromIdMapping(string oldItemId, string newItemId)
        {
            if (oldItemId == newItemId)
                return 0;

            lock (LockObject)
                return _connection.Execute("UPDATE [Item] SET ItemId = ?, IsNew = 0 WHERE ItemId = ?", newItemId,
                    oldItemId);
        }
        /// <summary>
        /// Removes all error rows recorded for the item and returns how many were deleted.
        /// </summary>
        public int ClearItemErrors(string itemId)
        {
            lock (LockObject)
                return _connection.Execute("DELETE FROM [ItemError] where ItemId = ?", itemId);
        }
		/// <summary>
		/// Same rename pattern for Location rows.
		/// </summary>
		public int UpdateLocationFromIdMapping(string oldLocationId, string newLocationId)
		{
			if (oldLocationId == newLocationId)
				return 0;

			lock (LockObject)
				return _connection.Execute("UPDATE [Location] SET LocationId = ?, IsNew = 0 WHERE LocationId = ?", newLocationId, oldLocationId);
		}

		/// <summary>
		/// Same rename pattern for LocationOwner rows.
		/// </summary>
		public int UpdateLocationOwnerFromIdMapping(string oldLocationOwnerId, string newLocationOwnerId)
		{
			if (oldLocationOwnerId == newLocationOwnerId)
				return 0;

			lock (LockObject)
				return _connection.Execute("UPDATE [LocationOwner] SET LocationOwnerId = ?, IsNew = 0 WHERE LocationOwnerId = ?", newLocationOwnerId, oldLocationOwnerId);
		}

        /// <summary>
        /// Subitems are stored in the Item table, so this runs the same statement as
        /// UpdateItemFromIdMapping.
        /// </summary>
        public int UpdateSubitemFromIdMapping(string oldItemId, string newItemId)
        {
            if (oldItemId == newItemId)
                return 0;

            lock (LockObject)
                return _connection.Execute("UPDATE [Item] SET ItemId = ?, IsNew = 0 WHERE ItemId = ?", newItemId,
                    oldItemId);
        }

		/// <summary>
		/// Has no equal-id shortcut, because the ETag is written even when the id is unchanged.
		/// Passing false leaves IsNew, IsChanged and IsDeleted as they are.
		/// </summary>
		public int UpdatePropertyValueFromIdMapping(string oldPropertyValueId, string newPropertyValueId,
			string newETag, bool resetLocalChangesIndicators = true)
		{
			lock (LockObject)
			{
				var sql = $"UPDATE [{"ItemPropertyValue"}] SET " +
				          "  ItemPropertyValueId = ?" +
				          "  ,ETag = ? ";

				if (resetLocalChangesIndicators)
					sql +=
						"  ,IsNew = 0" +
						"  ,IsChanged = 0" +
						"  ,IsDeleted = 0 ";

				sql += "WHERE ItemPropertyValueId = ?";

				// The flag adds no placeholders, so the three parameters are always new id, ETag
				// and old id, in that order.
				return _connection.Execute(sql, newPropertyValueId, newETag, oldPropertyValueId);
			}
		}

		/// <summary>
		/// Location counterpart of UpdatePropertyValueFromIdMapping, with the same parameter order
		/// and optional flag reset.
		/// </summary>
		public int UpdateLocationPropertyValueFromIdMapping(string oldLocationPropertyValueId, string newLocationPropertyValueId,
			string newETag, bool resetLocalChangesIndicators = true)
		{
			lock (LockObject)
			{
                var sql = $"UPDATE [{"LocationPropertyValue"}] SET " +
                           "  LocationPropertyValueId = ?" +
                           "  ,ETag = ? ";

                if (resetLocalChangesIndicators)
                    sql +=
                        "  ,IsNew = 0" +
                        "  ,IsChanged = 0" +
                        "  ,IsDeleted = 0 ";

                sql += "WHERE LocationPropertyValueId = ?";

                return _connection.Execute(sql, newLocationPropertyValueId, newETag, oldLocationPropertyValueId);
			}
		}

        /// <summary>
        /// Replaces the photo's row under its new server id. The old row is deleted, both objects
        /// are updated in memory and inserted again. Returns the insert count of the
        /// ItemPropertyPhoto; the photo's own insert count is discarded.
        /// </summary>
        public int UpdatePhotoIdAfterSync(ItemPropertyPhoto ipp, Photo photo, string newPhotoId, string fileName)
        {
            lock (LockObject)
            {
                // Must run before PhotoId is overwritten, because it deletes by the old id.
                DeletePhoto(photo.PhotoId);

                photo.PhotoId = newPhotoId;
                photo.FileName = fileName;
                ipp.PhotoId = newPhotoId;
                ipp.PhotoNeedsToBeUploaded = false;

                Insert(photo);
                return Insert(ipp);
            }
        }

        /// <summary>
        /// Validation runs before any write, so a type mismatch throws and leaves the row
        /// unchanged. Returns the update count and logs only when a row was updated.
        /// </summary>
        public int UpdateItemPropertyValue([NotNull] ItemPropertyValue propertyValue)
        {
            lock (LockObject)
            {
                ValidateValueContainer(propertyValue, propertyValue.PropertyId);

                var result = Update(propertyValue, false);

                if (result > 0)
                {
                    Log.Debug(m => m("Updated property value with id '{0}'", propertyValue.ItemPropertyValueId));
                }

                return result;
            }
        }




        /// <summary>
        /// Location counterpart of UpdateItemPropertyValue, with the same validate-then-update
        /// order.
        /// </summary>
        public int UpdateLocationPropertyValue([NotNull] LocationPropertyValue propertyValue)
        {
            lock (LockObject)
            {
                ValidateValueContainer(propertyValue, propertyValue.PropertyId);

                var result = Update(propertyValue, false);

                if (result > 0)
                {
                    Log.Debug(m => m("Updated location property value with id '{0}'", propertyValue.LocationPropertyValueId));
                }

                return result;
            }
        }

		/// <summary>
		/// Inserts or replaces any mapped object by its primary key under LockObject, so it is
		/// serialized with the other writes here.
		/// </summary>
		public int InsertOrReplace(object obj)
		{
			lock (LockObject)
			{
				return _connection.InsertOrReplace(obj);
			}
		}
    }
}
