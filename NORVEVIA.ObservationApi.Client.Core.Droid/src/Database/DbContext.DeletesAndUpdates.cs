/*
 * Deletes and updates rows in the local SQLite store through one shared connection, with most
 * public methods taking LockObject so statements from different threads do not interleave. The
 * generic Delete and UpdateImpl build parameterized SQL from the primary-key and updatable column
 * lists that GetPrimaryKeyColumnNames returns for the object's runtime type. On a NOT NULL
 * constraint failure they throw NotNullConstraintViolationException; any other SQLite error is
 * logged and rethrown. UpdateHasLocalChangesFlags rebuilds SheetItemWithLocalChanges from pending
 * property value and photo changes, either for every sheet item or for one. DeleteSheets removes
 * sheets and then clears dependent tables in a fixed order, so each step sees the rows the
 * previous step left without a parent. CopyDatabaseAndDeleteUsersFromCopy writes a copy of the
 * database file and strips user data from that copy only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using SQLite;


namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public partial class DbContext : IDisposable
    {
        /// <summary>
        /// Deletes one item property value through the generic Delete and returns the number of
        /// rows removed. The debug line is written only when a row was actually removed, so a null
        /// value or a row that is already gone returns 0 without logging.
        /// </summary>
        public int DeleteItemPropertyValue(ItemPropertyValue propertyValue)
        {
            // C# lock is reentrant on the same thread, so taking LockObject here and again inside
            // Delete does not deadlock.
            lock (LockObject)
            {
                var result = Delete(propertyValue);
                if (result > 0)
                {
                    Log.Debug(m => m("Deleted property value with id '{0}'", propertyValue.ItemPropertyValueId));
                }
                return result;
            }
        }

        /// <summary>
        /// Location counterpart of DeleteItemPropertyValue: a null argument or a missing row yields
        /// 0 and no log entry.
        /// </summary>
        public int DeleteLocationPropertyValue(LocationPropertyValue locationPropertyValue)
        {
            lock (LockObject)
            {
                var result = Delete(locationPropertyValue);
                if (result > 0)
                {
                    Log.Debug(
                        m => m("Deleted location property value with id '{0}'",
                            locationPropertyValue.LocationPropertyValueId));
                }
                return result;
            }
        }

        /// <summary>
        /// Looks the value up by id and deletes it while still holding the lock, so no other thread
        /// can change the row between lookup and delete. If the lookup yields null, Delete returns
        /// 0 instead of throwing.
        /// </summary>
        public int DeletePropertyValueById(string propertyValueId)
        {
            lock (LockObject)
            {
                var itemPropertyValue = GetItemPropertyValue(propertyValueId);
                return DeleteItemPropertyValue(itemPropertyValue);
            }
        }

        public int DeleteLocationPropertyValueById(string locationPropertyValueId)
        {
            lock (LockObject)
            {
                var locationPropertyValue = GetLocationPropertyValue(locationPropertyValueId);
                return DeleteLocationPropertyValue(locationPropertyValue);
            }
        }

        /// <summary>
        /// Deletes the row matching the object's primary key and returns the affected row count, or
        /// 0 for a null object. One placeholder is emitted per key column; a composite key TrialId,
        /// LocationId becomes "delete from [Table] where [TrialId] = ? and [LocationId] = ?", with
        /// the two key values bound in that order.
        /// </summary>
        public int Delete(object obj)
        {
            lock (LockObject)
            {
                if (obj == null)
                {
                    return 0;
                }

                int rows;
                var type = obj.GetType();

                var keyColumns = GetPrimaryKeyColumnNames(type);

                var map = _connection.GetMapping(type);

                // The key values are evaluated lazily at ToArray below, and both this projection
                // and the placeholder list walk PrimaryKeyColumns in the same order, which keeps
                // each value aligned with its placeholder.
                var pks = keyColumns.PrimaryKeyColumns.Select(x => x.GetValue(obj));
                var query = $"delete from [{map.TableName}] where " +
                            $"{string.Join(" and ", keyColumns.PrimaryKeyColumns.Select(x => $"[{x.Name}] = ?"))} ";
                try
                {
                    rows = _connection.Execute(query, pks.ToArray());
                }
                catch (SQLiteException sqlEx)
                {
                    // The extended code is read from the connection handle to tell a NOT NULL
                    // failure apart from other constraint failures, which fall through to the
                    // generic log-and-rethrow path.
                    if (sqlEx.Result == SQLite3.Result.Constraint &&
                        SQLite3.ExtendedErrCode(_connection.Handle) == SQLite3.ExtendedResult.ConstraintNotNull)
                    {
                        throw NotNullConstraintViolationException.New(sqlEx, map, obj);
                    }

                    // The message is read from the handle before any other statement runs on the
                    // connection and replaces it.
                    var sqlErrorMessage = SQLite3.GetErrmsg(_connection.Handle);
                    Log.Error(m => m("unable to delete record: '{0}'", sqlErrorMessage), sqlEx);
                    // Rethrowing with a bare throw keeps the original SQLite exception and its
                    // stack trace for the caller.
                    throw;
                }
                return rows;
            }
        }

        /// <summary>
        /// UpdateImpl takes no lock itself, so this wrapper is what serializes updates with the
        /// other operations on the connection.
        /// </summary>
        public int Update(object obj, bool checkETag = false)
        {
            lock (LockObject)
            {
                return UpdateImpl(obj, checkETag);
            }
        }

        /// <summary>
        /// Returns 0 for a null object; otherwise the rows changed, which is also 0 when no row has
        /// the key or the ETag condition excludes it. The bound values are the update columns
        /// followed by the key columns, matching the placeholder order: columns Name and Note with
        /// key Id give "UPDATE [T] SET [Name] = ?,[Note] = ? WHERE [Id] = ?" and values [name,
        /// note, id].
        /// </summary>
        public int UpdateImpl(object obj, bool checkETag = false)
        {
            if (obj == null)
            {
                return 0;
            }

            int rows;
            var type = obj.GetType();

            var keyColumns = GetPrimaryKeyColumnNames(type);

            var map = _connection.GetMapping(type);
            var cols = keyColumns.ColumnsToUpdate.Select(x => x.GetValue(obj));
            var pks = keyColumns.PrimaryKeyColumns.Select(x => x.GetValue(obj));
            var values = new List<object>(cols);
            values.AddRange(pks);
            var query = new System.Text.StringBuilder($"UPDATE [{map.TableName}] SET " +
                                                      $"{string.Join(",", keyColumns.ColumnsToUpdate.Select(x => $"[{x.Name}] = ?"))} " +
                                                      $"WHERE {string.Join(" AND ", keyColumns.PrimaryKeyColumns.Select(x => $"[{x.Name}] = ?"))} ");

            // With checkETag on, a non-null ETag is appended last, after the key values, to match
            // its placeholder. The row is then updated only when its stored ETag is non-null and
            // differs: stored "b" against "a" updates, while stored "a" against "a" gives 0 rows.
            // Under SQL NULL comparison, a stored NULL also gives 0 rows. A null ETag on the
            // object updates only rows whose stored ETag is not null.
            if (checkETag && obj is IHasETag iHasETag)
            {
                if (iHasETag.ETag != null)
                {
                    values.Add(iHasETag.ETag);
                    query.Append("AND [ETag] <> ? ");
                }
                else
                {
                    query.Append("AND [ETag] IS NOT NULL ");
                }
            }

            var sqlQueryStatement = query.ToString();
            try
            {
                rows = _connection.Execute(sqlQueryStatement, values.ToArray());
            }
            catch (SQLiteException sqlEx)
            {
                // Read right after the failure, while the handle still holds the error state of
                // the failed statement.
                var extendedError = SQLite3.ExtendedErrCode(_connection.Handle);
                if (sqlEx.Result == SQLite3.Result.Constraint && extendedError == SQLite3.ExtendedResult.ConstraintNotNull)
                {
                    throw NotNullConstraintViolationException.New(sqlEx, map, obj);
                }

                var sqlErrorMessage = SQLite3.GetErrmsg(_connection.Handle);
                Log.Error(m => m("unable to update record: '{0}'", sqlErrorMessage), sqlEx);
                throw;
            }

            return rows;
        }

        /// <summary>
        /// Disposes the shared connection without taking LockObject.
        /// </summary>
        public virtual void Dispose()
        {
            _connection.Dispose();
        }

        /// <summary>
        /// Sets every Sheet row back to SheetSynchronisationState.None and returns the number of
        /// sheets touched.
        /// </summary>
        public int ResetSheetSynchronizationStates()
        {
            lock (LockObject)
            {
                return _connection.Execute(
                    "UPDATE [Sheet] SET SynchronisationState = ?",
                    SheetSynchronisationState.None);
            }
        }

        /// <summary>
        /// Returns 1 when the sheet exists and 0 when no sheet has that id; nothing is inserted.
        /// </summary>
        public int UpdateSheetSynchronisationState(string sheetId, SheetSynchronisationState synchronisationState)
        {
            lock (LockObject)
            {
                return _connection.Execute(
                    "UPDATE [Sheet] SET SynchronisationState = ? WHERE SheetId = ?",
                    synchronisationState, sheetId);
            }
        }

        /// <summary>
        /// Despite its name this also creates the row. INSERT OR REPLACE only replaces an existing
        /// row when the new one collides with a unique or primary key on the table.
        /// </summary>
        public int UpdateTrialLocationRefinementSettings(string trialId, string locationId, string refinementSettingsJson)
        {
            lock (LockObject)
            {
                return _connection.Execute(
                    "INSERT OR REPLACE INTO [TrialLocationRefinementSettings] (TrialId, LocationId, RefinementSettingsJson) VALUES (?, ?, ?)",
                    trialId, locationId, refinementSettingsJson);
            }
        }

        /// <summary>
        /// Returns the stored JSON, or null when no row matches; SingleOrDefault throws if more
        /// than one row matches the trial and location pair.
        /// </summary>
        public string GetTrialLocationRefinementSettings(string trialId, string locationId)
        {
            lock (LockObject)
            {
                var result = _connection.Query<TrialLocationRefinementSettingsResult>(
                        "SELECT * FROM TrialLocationRefinementSettings WHERE TrialId = ? AND LocationId = ?",
                        trialId, locationId)
                    .SingleOrDefault();
                return result?.RefinementSettingsJson;
            }
        }

        /// <summary>
        /// Links the proxy user to the local user whose id equals ProxyUserId, or clears UserId to
        /// null when there is none, then stores the proxy user.
        /// </summary>
        public int InsertOrReplaceProxyUser(ProxyUser proxyUser)
        {
            lock (LockObject)
            {
                var user = GetUser(proxyUser.ProxyUserId);
                proxyUser.UserId = user?.UserId;
                return InsertOrReplaceProxyUserImpl(proxyUser);
            }
        }

        /// <summary>
        /// Runs under the caller's lock. It picks Insert or Update depending on whether a row with
        /// this ProxyUserId exists; Update re-enters the lock and runs without an ETag check.
        /// </summary>
        private int InsertOrReplaceProxyUserImpl(ProxyUser proxyUser)
        {
            var storedEntity = Find<ProxyUser>(x => x.ProxyUserId == proxyUser.ProxyUserId);
            if (storedEntity == null)
            {
                return Insert(proxyUser);
            }
            return Update(proxyUser);
        }

        /// <summary>
        /// Rebuilds the whole flag table in three timed steps: it empties the table, adds one row
        /// per trial, group and item that has flagged property values, then adds the rows whose
        /// photos still need uploading.
        /// </summary>
        public void UpdateHasLocalChangesFlags()
        {
            lock (LockObject)
            {
                using (LogUtils.TimedDebugLog(Log, ms => $"cleaned 'has local changes' in {ms} ms"))
                {
                    _connection.Execute(@"DELETE FROM [SheetItemWithLocalChanges]");
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check property values changes] in {ms} ms"))
                {
                    // A value counts for a sheet when its property is in the sheet's property set
                    // or subitem property set, and the item appears on the sheet. The value must
                    // also be in the sheet's group, unless the property is single-value, in which
                    // case it counts for every sheet whose set holds that property. GROUP BY 1, 2,
                    // 3 collapses duplicate triples, so a plain INSERT into the just-emptied table
                    // does not insert one triple twice.
                    _connection.Execute(
                        @"INSERT INTO [SheetItemWithLocalChanges]
                            SELECT
                                s.TrialId,
                                s.PropertyValueGroupId,
                                pv.ItemId
                            FROM [ItemPropertyValue] pv 
                            INNER JOIN PropertySetProperty psp ON psp.PropertyId = pv.PropertyId
                            INNER JOIN Property p         ON p.PropertyId = psp.PropertyId
                            INNER JOIN v_Sheet s          ON psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)
                                AND ( s.PropertyValueGroupId = pv.PropertyValueGroupId
                                OR p.IsSingleValueProperty = 1)
                            INNER JOIN v_SheetItem si     ON si.SheetId = s.SheetId AND si.ItemId = pv.ItemId
                            WHERE pv.IsNew OR pv.IsChanged OR pv.IsDeleted
                            GROUP BY 1, 2, 3");
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check photo changes] in {ms} ms"))
                {
                    // Uses INSERT OR REPLACE, so if the table has a unique key on these columns, a
                    // triple already added by the value step does not make this insert fail.
                    _connection.Execute(
                        @"INSERT OR REPLACE INTO [SheetItemWithLocalChanges]
                            SELECT
                                s.TrialId,
                                s.PropertyValueGroupId,
                                ipp.ItemId
                            FROM ItemPropertyPhoto ipp
                            INNER JOIN PropertySetProperty psp ON psp.PropertyId = ipp.PropertyId
                            INNER JOIN Property p         ON p.PropertyId = psp.PropertyId
                            INNER JOIN v_Sheet s          ON psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)
                                AND ( s.PropertyValueGroupId = ipp.PropertyValueGroupId
                                OR p.IsSingleValueProperty = 1)
                            INNER JOIN v_SheetItem si     ON si.SheetId = s.SheetId AND si.ItemId = ipp.ItemId
                            WHERE ipp.PhotoNeedsToBeUploaded
                            GROUP BY 1, 2, 3");
                }

            }
        }

        /// <summary>
        /// Refreshes the flags for one item on one sheet. It throws DbContextException when the
        /// sheet id is unknown, clears that item's rows for the sheet's group, then reinserts them
        /// from values and photos stored under that group or under SingleValuePropertyContainerId.
        /// </summary>
        public void UpdateHasLocalChangesFlags(string sheetId, string itemId)
        {
            lock (LockObject)
            {
                string propertyValueGroupId;
                using (LogUtils.TimedDebugLog(Log, ms => $"retrieved sheet data in {ms} ms"))
                {
                    var sheet = Find<Sheet>(x => x.SheetId == sheetId);
                    if (sheet == null)
                    {
                        throw new DbContextException($"unable to find sheet '{sheetId}'");
                    }

                    propertyValueGroupId = sheet.PropertyValueGroupId;
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"cleaned 'has local changes' in {ms} ms"))
                {
                    // Only rows for this sheet's group and item are removed; flags for the same
                    // item on other sheets stay untouched.
                    _connection.Execute(
                        @"DELETE FROM 
                              [SheetItemWithLocalChanges] 
                          WHERE 
                              PropertyValueGroupId = ? AND 
                              ItemId = ? ",
                        propertyValueGroupId, itemId);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check property values changes] in {ms} ms"))
                {
                    // Parameters bind in placeholder order: the sheet's group id, then
                    // SingleValuePropertyContainerId, then the item id. Values from the
                    // single-value container can join to other sheets that contain the item, so OR
                    // REPLACE is used rather than a plain insert into rows this method did not
                    // clear.
                    _connection.Execute(
                        @"INSERT OR REPLACE INTO [SheetItemWithLocalChanges]
                            SELECT
                                s.TrialId,
                                s.PropertyValueGroupId,
                                pv.ItemId
                            FROM [ItemPropertyValue] pv 
                            INNER JOIN PropertySetProperty psp ON psp.PropertyId = pv.PropertyId
                            INNER JOIN Property p         ON p.PropertyId = psp.PropertyId
                            INNER JOIN v_Sheet s          ON psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)
                                AND ( s.PropertyValueGroupId = pv.PropertyValueGroupId
                                OR p.IsSingleValueProperty = 1)
                            INNER JOIN v_SheetItem si     ON si.SheetId = s.SheetId AND si.ItemId = pv.ItemId
                            WHERE
                              (pv.PropertyValueGroupId = ? OR
                               pv.PropertyValueGroupId = ?)AND
                              pv.ItemId = ? AND
                              (pv.IsNew OR pv.IsChanged OR pv.IsDeleted)
                            GROUP BY 1, 2, 3", 
                        propertyValueGroupId, SingleValuePropertyContainerId, itemId);
                }

                using (LogUtils.TimedDebugLog(Log, ms => $"update 'has local changes' [check photo changes] in {ms} ms"))
                {
                    // Photo counterpart of the step above, limited to the same two groups and
                    // item, for photos flagged PhotoNeedsToBeUploaded.
                    _connection.Execute(
                        @"INSERT OR REPLACE INTO [SheetItemWithLocalChanges]
                            SELECT
                                s.TrialId,
                                s.PropertyValueGroupId,
                                ipp.ItemId

                            FROM ItemPropertyPhoto ipp
                            INNER JOIN PropertySetProperty psp ON psp.PropertyId = ipp.PropertyId
                            INNER JOIN Property p         ON p.PropertyId = psp.PropertyId
                            INNER JOIN v_Sheet s          ON psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)
                                AND ( s.PropertyValueGroupId = ipp.PropertyValueGroupId
                                OR p.IsSingleValueProperty = 1)
                            INNER JOIN v_SheetItem si     ON si.SheetId = s.SheetId AND si.ItemId = ipp.ItemId
                            WHERE
                              (ipp.PropertyValueGroupId = ? OR
                               ipp.PropertyValueGroupId = ?)AND
                              ipp.ItemId = ? AND
                              ipp.PhotoNeedsToBeUploaded = 1
                            GROUP BY 1, 2, 3", 
                        propertyValueGroupId, SingleValuePropertyContainerId, itemId);
                }
            }
        }

        /// <summary>
        /// Returns true after copying the file to destinationPath, overwriting it, and stripping
        /// the copy. The copy gets ProxyUser.UserId cleared and all User rows deleted. If any
        /// trial-user record of the current user has HideItemDetails, item descriptions and
        /// ItemExtraInfo rows are removed as well. Any exception is logged and returns false.
        /// </summary>
        public bool CopyDatabaseAndDeleteUsersFromCopy(string destinationPath, IFileSystem fileSystem, IObservationApiSettings settings)
        {
            var sourcePath = _connection.DatabasePath;

            lock (LockObject)
            {
                Log.Debug(m => m("CopyDatabaseAndDeleteUsersFromCopy- copy database file from '{0}' to '{1}'",
                    sourcePath, destinationPath));

                try
                {
                    // force overwrite
                    var trialUsers = GetTrialUsersForUser(settings.CurrentUserId);
                    // The file copy happens while LockObject is held, so no statement from this
                    // context runs on the source file during the copy.
                    fileSystem.CopyFile(sourcePath, destinationPath, true);
                    // A separate connection opened on the copied file, so the stripping below
                    // never touches the live database; it is disposed before the method returns.
                    using (var connection = new SQLiteConnection(destinationPath, true))
                    {
                        var rowsAffected = connection.Execute(
                            @"update ProxyUser set UserId = null");

                        connection.DeleteAll<User>();
                        // Uses the trial users read before the copy; when none has
                        // HideItemDetails, item details stay in the copy.
                        if (trialUsers.Any(tu => tu.HideItemDetails))
                        {
                            rowsAffected += connection.Execute(
                                @"update Item set Description = null");
                            connection.DeleteAll<ItemExtraInfo>();
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(m => m("CopyDatabaseAndDeleteUsersFromCopy - Copy failed"), e);
                    return false;
                }

                Log.Debug(m => m("CopyDatabaseAndDeleteUsersFromCopy - succeeded"));
            }
            return true;
        }

        /// <summary>
        /// Removes the photo's item links first and then the photo row. An unknown id deletes
        /// nothing and raises no error.
        /// </summary>
        public void DeletePhoto(string photoId)
        {
            lock (LockObject)
            {
                _connection.Execute(
                    @"delete from ItemPropertyPhoto where PhotoId = ?",
                    photoId);
                _connection.Execute(
                    @"delete from Photo where PhotoId = ?",
                    photoId);
            }
        }

        /// <summary>
        /// Deletes the given sheets, then clears data no longer reachable from any remaining sheet,
        /// trial or property set. Each step logs and wraps its failure in DbContextException. One
        /// placeholder is built per id, so ["a","b","c"] gives "in (?,?,?)".
        /// </summary>
        public void DeleteSheets(string[] sheetIds)
        {
            lock (LockObject)
            {
                string placeholder = string.Join(",", sheetIds.Select(x => "?"));
                var values = new List<object>();
                values.AddRange(sheetIds);
                var valuesArray = values.ToArray();

                int rowsAffected;

                string query;
                
                try
                {
                    query = $"delete from Sheet where SheetId in ({placeholder})";
                    rowsAffected = _connection.Execute(query, valuesArray);
                    Log.Debug(m => m("deleted # {0} sheets", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete sheets"), ex);
                    throw new DbContextException("unable to delete sheets", ex);
                }

                // Runs before the value and photo cleanup below, which check ItemId against
                // TrialItem.
                DeleteUnusedTrialsImpl();

                try
                {
                    // Removes property values whose property is in no property set, or whose item
                    // is in no trial. It also removes values whose group no remaining sheet uses,
                    // except values stored under the single-value container group.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [ItemPropertyValue] " +
                        @"WHERE PropertyId NOT IN (select psp.PropertyId from [PropertySetProperty] psp) " +
                        @"OR (PropertyValueGroupId NOT IN (select s.PropertyValueGroupId from [Sheet] s) AND PropertyValueGroupId != ?)" +
                        @"OR ItemId NOT IN (select ti.ItemId from [TrialItem] ti)",
                        SingleValuePropertyContainerId);
                    Log.Debug(m => m("deleted # {0} property values", rowsAffected));
                } 
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete property values"), ex);
                    throw new DbContextException("unable to delete property values", ex);
                }

                try
                {
                    // Same rules for photo links. This runs before DeleteUnusedPhotos, so photos
                    // whose last links were just removed are already unlinked when that cleanup
                    // runs.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [ItemPropertyPhoto] " +
                        @"WHERE PropertyId NOT IN (select psp.PropertyId from [PropertySetProperty] psp) " +
                        @"OR (PropertyValueGroupId NOT IN (select s.PropertyValueGroupId from [Sheet] s) AND PropertyValueGroupId != ?)" +
                        @"OR ItemId NOT IN (select ti.ItemId from [TrialItem] ti)",
                        SingleValuePropertyContainerId);
                    Log.Debug(m => m("deleted # {0} item property photos", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                DeleteUnusedPhotos();

                try
                {
                    // Removes groups no sheet refers to, keeping groups flagged as the
                    // single-value property container.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [PropertyValueGroup] "                 +
                        @"WHERE PropertyValueGroupId NOT IN "                +
                        @"(select s.PropertyValueGroupId from Sheet s) " + 
                        @"AND IsSingleValuePropertyContainer = 0");
                    Log.Debug(m => m("deleted # {0} property-value-groups", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete property-value-groups"), ex);
                    throw new DbContextException("unable to delete property-value-groups  ", ex);
                }

                // Each table named in PropertyConstraintTableNames loses rows for properties no
                // longer in any set. This runs before Property rows are deleted, and a failure
                // names the table in the exception.
                foreach (var constraintTable in PropertyConstraintTableNames)
                {
                    var sqlCommand = "DELETE FROM [" + constraintTable + "] " +
                                     "WHERE PropertyId NOT IN (select psp.PropertyId from PropertySetProperty psp)";
                    try
                    {
                        rowsAffected = _connection.Execute(sqlCommand);
                        Log.Debug(m => m("deleted # {0} '{1}' constraints", rowsAffected, constraintTable));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(m => m("unable to delete '{0}' constraints", constraintTable), ex);
                        throw new DbContextException($"unable to delete '{constraintTable}' constraints", ex);
                    }
                }

                try
                {
                    // Deletes properties that are in no property set, after their constraint rows
                    // have been cleared above.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [Property] " +
                        @"WHERE PropertyId NOT IN (select psp.PropertyId from PropertySetProperty psp)");
                    Log.Debug(m => m("deleted # {0} properties", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete properties"), ex);
                    throw new DbContextException("unable to delete properties  ", ex);
                }

                try
                {
                    // Removes values of code tables that no CodeTableValueConstraints row refers
                    // to. This runs before the code tables themselves are deleted.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [CodeTableValue] " +
                        @"WHERE CodeTableId NOT IN (select c.CodeTableId from [CodeTableValueConstraints] c) ");
                    Log.Debug(m => m("deleted # {0} codetablevalues", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete codetablevalues"), ex);
                    throw new DbContextException("unable to delete codetablevalues  ", ex);
                }

                try
                {
                    // Same condition for the code tables, applied after their values are gone.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [CodeTable] " +
                        @"WHERE CodeTableId NOT IN (select c.CodeTableId from [CodeTableValueConstraints] c) ");
                    Log.Debug(m => m("deleted # {0} codetables", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete codetables"), ex);
                    throw new DbContextException("unable to delete codetables  ", ex);
                }


                try
                {
                    // Removes items that no trial lists in TrialItem.
                    rowsAffected = _connection.Execute(
                        @"DELETE FROM [Item] WHERE ItemId NOT IN (select si.ItemId from TrialItem si)");
                    Log.Debug(m => m("deleted # {0} items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete items"), ex);
                    throw new DbContextException("unable to delete items", ex);
                }

                // The last location, location owner and context information cleanup runs after
                // items and properties have been removed.
                DeleteUnusedLocations();
                DeleteUnusedLocationOwners();
                DeleteUnusedContextInformationRecords();
            }
        }

        /// <summary>
        /// Locked entry point for trial cleanup. DeleteSheets calls DeleteUnusedTrialsImpl directly
        /// because it already holds LockObject.
        /// </summary>
        public void DeleteUnusedTrials()
        {
            lock (LockObject)
            {
                DeleteUnusedTrialsImpl();
            }
        }
    }
}
