/*
 * Provides the SQLite query and command layer of the database context: user and proxy-user writes,
 * transaction pass-throughs, embedded DDL script execution, and read queries over trials, sheets,
 * items, locations, photos and local-change flags. Almost every method takes LockObject before it
 * touches the shared _connection, so calls from different threads run one at a time. sqlite-net's
 * Query returns a filled List, so results are complete before the lock is released. Script
 * execution loads an embedded resource, splits it into statements and runs them in one
 * transaction, with foreign keys optionally switched off around it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.View;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public partial class DbContext : IDisposable
    {
        /// <summary>
        /// Writes the user, then records the user as its own proxy (ProxyUserId and UserId both set
        /// to the user's id). Returns the row count of the user write only; the proxy write's count
        /// is discarded.
        /// </summary>
        public int InsertOrReplace(User user)
        {
            // The cast to object selects the general InsertOrReplace overload; without it,
            // overload resolution would pick this User overload again and recurse.
            var insertOrReplace = InsertOrReplace((object)user);
            InsertOrReplaceProxyUser(new ProxyUser {ProxyUserId = user.UserId, UserId = user.UserId});
            return insertOrReplace;
        }

        /// <summary>
        /// Deletes a user
        /// </summary>
        /// <param name="userId">Internal user ID</param>
        /// <returns>The number of rows modified</returns>
        public int DeleteUser(string userId)
        {
            // An unknown id returns 0 before any write, so no proxy row is created for a user that
            // never existed.
            if (GetUser(userId) == null)
                return 0;

            // Before the user row is deleted, the proxy entry for this id is rewritten with a null
            // UserId, detaching the proxy from the user being removed.
            InsertOrReplaceProxyUserImpl(new ProxyUser { ProxyUserId = userId, UserId = null });

            return _connection.Execute("DELETE FROM User WHERE UserId = ?", userId);
        }

        public void Rollback() { _connection.Rollback(); }
        public void Commit() { _connection.Commit(); }
        public void BeginTransaction() { _connection.BeginTransaction(); }

        /// <summary>
        /// Runs a parameterised scalar query under the shared lock; the args fill the '?'
        /// placeholders in order.
        /// </summary>
        public T ExecuteScalar<T>(string query, params object[] args)
        {
            lock (LockObject)
            {
                return _connection.ExecuteScalar<T>(query, args);
            }
        }
        /// <summary>
        /// Runs a parameterised non-query under the shared lock and returns the number of affected
        /// rows reported by SQLite.
        /// </summary>
        public int Execute(string query, params object[] args)
        {
            lock (LockObject)
            {
                return _connection.Execute(query, args);
            }
        }

        /// <summary>
        /// Executes the content of a DB script in a single transaction.
        /// </summary>
        /// <param name="dbScriptFileName">Name of the script file.</param>
        /// <param name="disableForeignKeysForScript">If set to <c>true</c> disable foreign keys for the script.</param>
        public void ExecuteDBScript(string dbScriptFileName, bool disableForeignKeysForScript = false)
        {
            lock (LockObject)
            {
                if (disableForeignKeysForScript)
                {
                    _connection.Execute("PRAGMA foreign_keys=OFF;");
                }

                // Statements are separated by splitting on every ';', so a script statement must
                // not itself contain a semicolon. Text after the last ';' becomes a trailing
                // fragment; blank fragments are skipped below.
                var commands = GetDBScript(dbScriptFileName).Split(';');

                Log.Debug(m => m("Creating or upgrading database..."));

                _connection.BeginTransaction();
                try
                {
                    Log.Debug(m => m("Creating or upgrading tables..."));

                    // Each statement is run one by one inside the same transaction, so a failure
                    // in any of them leads to the rollback in the catch blocks and none of the
                    // script's changes persist.
                    foreach (var command in commands.Where(x => !string.IsNullOrWhiteSpace(x)))
                    {
                        ExecuteDataDefinitionLanguageCommand(command);
                    }

                    // With foreign keys off, constraints were not enforced while the script ran,
                    // so the check is run before the changes are committed.
                    if (disableForeignKeysForScript)
                    {
                        // Check foreign keys constraints: PRAGMA foreign_key_check;
                        _connection.Execute("PRAGMA foreign_key_check;");

                        _connection.Commit();
                        _connection.Execute("PRAGMA foreign_keys=ON;");
                    }
                    else
                    {
                        _connection.Commit();
                    }

                    Log.Debug(m => m("Finished."));
                }
                catch (SQLiteException e)
                {
                    // SQLite failures are logged with the result code and then rethrown as a
                    // DbContextException that carries the script name, whether foreign keys were
                    // disabled, and SQLite's last error message.
                    Log.Error(m => m("unable to execute DDL script (source: '{0}', result: '{1}')", e.Source, e.Result), e);

                    _connection.Rollback();

                    var errmsg = SQLite3.GetErrmsg(_connection.Handle);
                    throw new DbContextException("ExecuteDBScript failed for script '" + dbScriptFileName + "' (disable FK's: " + (disableForeignKeysForScript ? "yes" : "no") + "): " + errmsg, e);
                }
                catch (Exception e)
                {
                    Log.Error(m => m("unable to execute DDL script"), e);

                    _connection.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// Executes a single query.
        /// </summary>
        /// <param name="command">Command to execute</param>
        private void ExecuteDataDefinitionLanguageCommand(string command)
        {
            // Wraps a single statement so a SQLite error names the exact failing command;
            // ExecuteDBScript's SQLiteException catch does not see this exception and handles it
            // in its general catch instead.
            try
            {
                _connection.Execute(command);
            }
            catch (SQLiteException e)
            {
                var errmsg = SQLite3.GetErrmsg(_connection.Handle);
                throw new DbContextException("unable to execute command '" + command + "': " + errmsg, e);
            }
        }

        /// <summary>
        /// Gets the DB script.
        /// </summary>
        /// <param name="scriptFileName">Name of the script file.</param>
        /// <returns></returns>
        private static string GetDBScript(string scriptFileName)
        {
            // Scripts are embedded resources. The name is the namespace prefix plus the file name,
            // for example "NORVEVIA.ObservationApi.Client.Core.Droid.Scripts.Upgrade.sql".
            return GetScript(String.Format("NORVEVIA.ObservationApi.Client.Core.Droid.Scripts.{0}", scriptFileName));
        }

        /// <summary>
        /// Gets the script.
        /// </summary>
        /// <param name="resourceName">The filename of the script.</param>
        /// <returns></returns>
        /// <exception cref="FileNotFoundException"></exception>
        private static string GetScript(string resourceName)
        {
            // Looks the resource up by its full manifest name in the executing assembly. A missing
            // resource (null stream) or empty content both lead to the FileNotFoundException at
            // the end, so callers never receive an empty script.
            string data;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        data = reader.ReadToEnd();
                        if (!string.IsNullOrEmpty(data))
                        {
                            return data;
                        }
                    }
                }
            }

            throw new FileNotFoundException("Error getting: " + resourceName);
        }

        /// <summary>
        /// Returns every row of the table mapped to T. ToList runs the query while the lock is
        /// held, so the caller gets a finished list rather than a deferred query that would run
        /// later outside the lock.
        /// </summary>
        public IEnumerable<T> GetItems<T>() where T : new()
        {
            lock (LockObject)
            {
                return _connection.Table<T>()
                    .ToList();
            }
        }
        /// <summary>
        /// sqlite-net translates the predicate to a SQL WHERE clause; ToList materialises the
        /// matching rows inside the lock.
        /// </summary>
        public IEnumerable<T> GetItems<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (LockObject)
            {
                return _connection.Table<T>()
                    .Where(predicate)
                    .ToList();
            }
        }
        /// <summary>
        /// Returns the first user whose UserId matches, or null when there is none; DeleteUser
        /// relies on that null to detect an unknown id.
        /// </summary>
        public User GetUser(string userId)
        {
            lock (LockObject)
            {
                return _connection.Find<User>(u => u.UserId == userId);
            }
        }
        /// <summary>
        /// Returns all UserError rows of the given user, with no ordering.
        /// </summary>
        public IEnumerable<UserError> GetShowToUserErrors(string userId)
        {
            lock (LockObject)
            {
                var sql = "SELECT * FROM UserError WHERE UserId = ?";
                return _connection.Query<UserError>(sql, userId);
            }
        }
        /// <summary>
        /// Deletes all UserError rows of the user and returns how many were removed, 0 when there
        /// were none.
        /// </summary>
        public int DeleteShowToUserErrors(string userId)
        {
            lock (LockObject)
            {
                var sql = "DELETE FROM UserError WHERE UserId = ? ";
                return _connection.Execute(sql, userId);
            }
        }

        /// <summary>
        /// Sheets are inner-joined to their PropertyValueGroup, so a sheet without a matching group
        /// is left out, and the result is ordered newest StartDateTime first. A null trialId leaves
        /// out the trial filter and returns the user's sheets from every trial.
        /// </summary>
        public IEnumerable<Sheet> GetSheetsForUser(string userId, string trialId = null)
        {
            lock (LockObject)
            {
                var sqlBuilder = new StringBuilder("SELECT s.* " +
                                               "FROM [Sheet] s " +
                                               "INNER JOIN [PropertyValueGroup] pvg ON (pvg.PropertyValueGroupId == s.PropertyValueGroupId)" +
                                               "WHERE s.UserId = ? ");
                // Parameters are collected in the same order their '?' placeholders are appended,
                // keeping the args aligned with the SQL.
                var sqlParams = new List<object> {userId};

                if (trialId != null)
                {
                    sqlBuilder.Append("AND s.TrialId = ? ");
                    sqlParams.Add(trialId);
                }

                sqlBuilder.Append("ORDER BY pvg.StartDateTime DESC");

                var sql = sqlBuilder.ToString();
                var args = sqlParams.ToArray();

                using (LogUtils.TimedDebugLog(Log, x => $"Queried sheets for user {userId} in {x} ms."))
                {
                    return _connection.Query<Sheet>(sql, args);
                }
            }
        }

        /// <summary>
        /// Returns the ids of the user's sheets, optionally narrowed to one property value group; a
        /// null propertyValueGroupId gives all the user's sheet ids. Full rows are read and then
        /// projected to SheetId.
        /// </summary>
        public IEnumerable<string> GetSheetIdsForPropertyValueGroup(string propertyValueGroupId, string userId)
        {
            lock (LockObject)
            {
                var sqlBuilder = new StringBuilder("SELECT s.* " +
                                                   "FROM [Sheet] s " +
                                                   "WHERE s.UserId = ? ");
                var sqlParams = new List<object> { userId };

                if (propertyValueGroupId != null)
                {
                    sqlBuilder.Append("AND s.PropertyValueGroupId = ? ");
                    sqlParams.Add(propertyValueGroupId);
                }

                var sql = sqlBuilder.ToString();
                var args = sqlParams.ToArray();

                return _connection.Query<Sheet>(sql, args).Select(s => s.SheetId);
            }
        }

        /// <summary>
        /// Same shape as GetSheetIdsForPropertyValueGroup but narrowed by trial; a null trialId
        /// returns every sheet id of the user.
        /// </summary>
        public IEnumerable<string> GetSheetIdsForTrial(string trialId, string userId)
        {
            lock (LockObject)
            {
                var sqlBuilder = new StringBuilder("SELECT s.* " +
                                                   "FROM [Sheet] s " +
                                                   "WHERE s.UserId = ? ");
                var sqlParams = new List<object> { userId };

                if (trialId != null)
                {
                    sqlBuilder.Append("AND s.TrialId = ? ");
                    sqlParams.Add(trialId);
                }

                var sql = sqlBuilder.ToString();
                var args = sqlParams.ToArray();

                return _connection.Query<Sheet>(sql, args).Select(s => s.SheetId);
            }
        }

        /// <summary>
        /// Trials that hold at least one sheet of the user. EXISTS returns each trial once however
        /// many sheets match, sorted by display name with NOCASE (ASCII case ignored).
        /// </summary>
        public IEnumerable<Trial> GetTrialsForUserSheets(string userId)
        {
            const string sql = @"SELECT t.* FROM [Trial] t
                WHERE EXISTS (
                    SELECT 1
                    FROM [Sheet] s
                    WHERE s.TrialId = t.TrialId
                      AND s.UserId = ?
                )
                ORDER BY t.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {
                return _connection.Query<Trial>(sql, userId);
            }
        }

        /// <summary>
        /// Trials the user is assigned to through TrialUser, each once, sorted by display name
        /// ignoring ASCII case. Unlike GetTrialsForUserSheets, a trial counts even when the user
        /// has no sheets in it.
        /// </summary>
        public IEnumerable<Trial> GetTrialsForUser(string userId)
        {
            const string sql = @"SELECT t.* FROM [Trial] t
                WHERE EXISTS (
                    SELECT 1
                    FROM [TrialUser] tu
                    WHERE tu.TrialId = t.TrialId
                      AND tu.UserId = ?
                )
                ORDER BY t.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {
                return _connection.Query<Trial>(sql, userId);
            }
        }

        /// <summary>
        /// Items linked to the trial through TrialItem whose IsNew column is non-zero.
        /// </summary>
        public IEnumerable<Item> GetNewItemsForTrial(string trialId)
        {
            const string sql = @"
                    SELECT i.*
                    FROM [TrialItem] ti
                    INNER JOIN [Item] i ON i.ItemId = ti.ItemId
                    WHERE ti.TrialId = ? AND i.IsNew ";

            lock (LockObject)
            {
                return _connection.Query<Item>(sql, trialId);
            }
        }

        /// <summary>
        /// Items of every trial the user is assigned to. There is no DISTINCT over TrialItem, so an
        /// item linked to two of the user's trials comes back twice.
        /// </summary>
        public IEnumerable<Item> GetItemsForUser(string userId)
        {
            const string sql = @"
                    SELECT i.* FROM [TrialItem] ti
                    INNER JOIN [Item] i ON i.ItemId = ti.ItemId
                    WHERE EXISTS (
                        SELECT 1
                        FROM [TrialUser] tu
                        WHERE tu.TrialId = ti.TrialId AND tu.UserId = ?
                    )";

            lock (LockObject)
            {
                return _connection.Query<Item>(sql, userId);
            }
        }

        /// <summary>
        /// Trials that both contain the item and are assigned to the user. Arguments go userId then
        /// itemId because that is the order of the '?' placeholders in the two joins.
        /// </summary>
        public IEnumerable<Trial> GetTrialItemForItemId(string itemId, string userId)
        {
            const string sql = @"
                    SELECT t.* 
                    FROM [Trial] t
                        INNER JOIN [TrialUser] tu ON tu.TrialId = t.TrialId AND tu.UserId = ?
                        INNER JOIN [TrialItem] ti ON ti.TrialId = t.TrialId AND ti.ItemId = ? ";

            lock (LockObject)
            {
                return _connection.Query<Trial>(sql, userId, itemId);
            }
        }

        /// <summary>
        /// Every sheet of each trial that contains the item and is assigned to the user, with the
        /// trial's display name as TrialName. The EXISTS filters trials, not sheets, so all sheets
        /// of a qualifying trial are returned. Argument order matches the placeholders: userId,
        /// then itemId.
        /// </summary>
        public IEnumerable<TrialSheet> GetSheetsForTrialItem(string itemId, string userId)
        {
            const string sql = @"
                    SELECT t.Displayname AS TrialName, s.*
                    FROM [Trial] t
                    INNER JOIN [Sheet] s ON s.TrialId = t.TrialId
                    WHERE EXISTS (
                        SELECT 1
                        FROM [Trial] tr
                        INNER JOIN [TrialUser] tu ON tu.TrialId = tr.TrialId AND tu.UserId = ?
                        INNER JOIN [TrialItem] ti ON ti.TrialId = tr.TrialId AND ti.ItemId = ?
                        WHERE tr.TrialId = t.TrialId
                    )";


            lock (LockObject)
            {
                return _connection.Query<TrialSheet>(sql, userId, itemId);
            }
        }

        /// <summary>
        /// Returns the user's TrialUser link rows as stored, with no join and no ordering.
        /// </summary>
        public IEnumerable<TrialUser> GetTrialUsersForUser(string userId)
        {
            const string sql = @"SELECT tu.* FROM [TrialUser] tu WHERE tu.UserId = ? ";

            lock (LockObject)
            {
                return _connection.Query<TrialUser>(sql, userId);
            }

        }

        /// <summary>
        /// Builds trial view models from the user's TrialUser rows joined to Trial, so expiration
        /// and outdated flags come from the link row and the descriptive fields from the trial.
        /// </summary>
        public IEnumerable<TrialViewModel> GetTrialViewModelsForUser(string userId)
        {
            IEnumerable<TrialViewModel> trials;

            lock (LockObject)
            {
                // trials is given an empty list before the timed log scope because the log lambda
                // captures the variable; whenever that lambda runs, it counts whatever list trials
                // holds at that moment.
                trials = new List<TrialViewModel>();
                using (LogUtils.TimedDebugLog(Log, x => $"Queried #{trials.Count()} trials for user {userId} in {x} ms."))
                {
                    const string sql = @"SELECT
                            tu.TrialId,
                            t.DisplayName,
                            t.Description,
                            t.PropertySetId,
                            t.SubitemPropertySetId,
                            t.LocationPropertySetId,
                            tu.ExpirationDateTime,
                            tu.IsOutdated,
                            t.TranslationKey
                        FROM [TrialUser] tu
                        INNER JOIN [Trial] t ON tu.TrialId = t.TrialId
                        WHERE tu.UserId = ?
                        ORDER BY t.DisplayName COLLATE NOCASE ASC";

                    trials = _connection.Query<TrialViewModel>(sql, userId);
                    return trials;
                }
            }
        }

        /// <summary>
        /// Locations linked to the trial through TrialLocation; the IN subquery returns each
        /// location once even if it is linked more than once. Sorted by display name ignoring ASCII
        /// case.
        /// </summary>
        public IEnumerable<Location> GetLocationsForTrial(string trialId)
        {
            const string sql = @"
                SELECT l.* FROM [Location] l
                WHERE l.LocationId IN (
                    SELECT tl.LocationId
                    FROM [TrialLocation] tl
                    WHERE tl.TrialId = ?
                )
                ORDER BY l.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {
                return _connection.Query<Location>(sql, trialId);
            }
        }
        /// <summary>
        /// Locations used by at least one of the user's sheets, each returned once because of
        /// EXISTS, ordered by display name ignoring ASCII case.
        /// </summary>
        public IEnumerable<Location> GetLocationsForUser(string userId)
        {
            var sql = "SELECT l.* " +
                      "FROM [Location] l " +
                      "WHERE EXISTS ( " +
                      "    SELECT 1 " +
                      "    FROM [Sheet] s " +
                      "    WHERE s.LocationId = l.LocationId " +
                      "      AND s.UserId = ? " +
                      ") " +
                      "ORDER BY l.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {

                using (LogUtils.TimedDebugLog(Log, x => $"Queried locations for user {userId} in {x} ms."))
                {
                    return _connection.Query<Location>(sql, userId);
                }
            }
        }

        /// <summary>
        /// Finds sheets that contain the item and whose item or subitem property set includes the
        /// property. A sheet also has to belong to the given value group, unless the property is
        /// single-valued, in which case sheets of every group match. For example, with a
        /// single-value property P, every sheet containing the item and using P is returned
        /// whatever its group. propertyId is passed twice because two placeholders use it.
        /// </summary>
        public IEnumerable<Sheet> GetSheetsContainingPropertyValue(string itemId, string propertyId, string propertyValueGroupId)
        {
            var sql = "SELECT s.* " +
                      "FROM v_Sheet s " +
                      "WHERE EXISTS (SELECT * FROM v_SheetItem si WHERE si.ItemId = ? AND si.SheetId = s.SheetId) " +
                      "AND EXISTS (" +
                      "    SELECT *" +
                      "    FROM PropertySetProperty psp" +
                      "    WHERE psp.PropertySetId IN (s.PropertySetId, s.SubitemPropertySetId)" +
                      "    AND psp.PropertyId = ?) " +
                      "AND (s.PropertyValueGroupId = ? OR EXISTS (SELECT * FROM Property p WHERE p.PropertyId = ? AND p.IsSingleValueProperty = 1))";

            lock (LockObject)
            {
                return _connection.Query<Sheet>(sql, itemId, propertyId, propertyValueGroupId, propertyId);
            }
        }

        /// <summary>
        /// Reads every sheet-item view row flagged HasLocalChanges = 1, across all sheets and
        /// users.
        /// </summary>
        public IEnumerable<v_SheetItem> GetSheetItemsWithLocalChanges()
        {
            const string sql = "SELECT * FROM v_SheetItem WHERE HasLocalChanges = 1";

            lock (LockObject)
            {
                return _connection.Query<v_SheetItem>(sql);
            }
        }

        /// <summary>
        /// True when the location has at least one property value marked new, changed or deleted.
        /// The app setting is read before the lock; when it is on, only values owned by userId are
        /// counted, otherwise changes by any owner count.
        /// </summary>
        public bool IsLocationWithLocalChanges(string locationId, string userId)
        {
            var locationPropertyValuesAreUserOwned = GetLocationPropertyValuesAreUserOwnedAppSetting();

            lock (LockObject)
            {
                var sql = "SELECT COUNT(*) " +
                          "FROM [LocationPropertyValue]" +
                          "WHERE LocationId = ? AND (IsNew OR IsChanged OR IsDeleted)";
                var args = new List<object> { locationId };

                if (locationPropertyValuesAreUserOwned)
                {
                    // Filter results by OwnerUserId if LocationPropertyValues are user owned
                    sql += " AND OwnerUserId = ?";
                    args.Add(userId);
                }

                return _connection.ExecuteScalar<int>(sql, args.ToArray()) > 0;
            }
        }

        /// <summary>
        /// True when the sheet's trial and property value group have a row in
        /// SheetItemWithLocalChanges; changes are matched by trial and value group, not by sheet
        /// id.
        /// </summary>
        public bool IsSheetWithLocalChanges(string sheetId)
        {
            lock (LockObject)
            {
                // count starts at -1 and is captured by the log lambda, so the logged number is
                // whatever count holds when that lambda runs.
                var count = -1;
                using (LogUtils.TimedDebugLog(Log, x => $"Queried #{count} sheets with local changes in {x} ms."))
                {
                    count = _connection.ExecuteScalar<int>("SELECT COUNT(*) " +
                        "FROM [Sheet] s " +
                        "WHERE s.SheetId = ? " +
                        "AND EXISTS (" +
                        "  SELECT siwlc.TrialId " +
                        "  FROM [SheetItemWithLocalChanges] siwlc " +
                        "  WHERE siwlc.TrialId = s.TrialId " +
                        "  AND siwlc.PropertyValueGroupId = s.PropertyValueGroupId " +
                        ") ", sheetId);

                    return count > 0;
                }
            }
        }

        /// <summary>
        /// Returns the link rows that attach photos to one item and property;
        /// GetPhotosForItemAndProperty returns the photo records behind the same links.
        /// </summary>
        public IEnumerable<ItemPropertyPhoto> GetItemPropertyPhotosForItemAndProperty(string itemId, string propertyId)
        {
            lock (LockObject)
            {
                return _connection.Query<ItemPropertyPhoto>("SELECT ipp.* " +
                                                            "FROM [ItemPropertyPhoto] ipp " +
                                                            "WHERE ipp.ItemId = ? AND ipp.PropertyId = ?", itemId, propertyId);

            }
        }

        /// <summary>
        /// Photos reached through ItemPropertyPhoto for the given item and property; a photo linked
        /// more than once to that pair appears once per link.
        /// </summary>
        public IEnumerable<Photo> GetPhotosForItemAndProperty(string itemId, string propertyId)
        {
            lock (LockObject)
            {
                return _connection.Query<Photo>("SELECT p.* " +
                                                "FROM [Photo] p " +
                                                "INNER JOIN [ItemPropertyPhoto] ipp ON (ipp.PhotoId == p.PhotoId) " +
                                                "WHERE ipp.ItemId = ? AND ipp.PropertyId = ?", itemId, propertyId);
            }
        }

        /// <summary>
        /// Items of the sheet in sheet order: by Sequence, then ParentItemId (SQLite sorts NULLs
        /// first in ascending order), then display name ignoring ASCII case. GetSheetItemsForSheet
        /// uses the same join and ORDER BY for the sheet-item rows.
        /// </summary>
        public IEnumerable<Item> GetItemsForSheet(string sheetId)
        {
            const string sql = "SELECT i.* " +
                               "FROM [v_SheetItem] si " +
                               "INNER JOIN [Item] i ON i.ItemId = si.ItemId " +
                               "WHERE si.SheetId = ? " +
                               "ORDER BY si.Sequence ASC, i.ParentItemId, i.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {
                return _connection.Query<Item>(sql, sheetId);
            }
        }

        /// <summary>
        /// Returns the sheet-item view rows rather than the items, with the same join and ordering
        /// as GetItemsForSheet.
        /// </summary>
        public IEnumerable<v_SheetItem> GetSheetItemsForSheet(string sheetId)
        {
            const string sql = "SELECT si.* " +
                               "FROM [v_SheetItem] si " +
                               "INNER JOIN [Item] i ON i.ItemId = si.ItemId " +
                               "WHERE si.SheetId = ? " +
                               "ORDER BY si.Sequence ASC, i.ParentItemId, i.DisplayName COLLATE NOCASE ASC";

            lock (LockObject)
            {
                return _connection.Query<v_SheetItem>(sql, sheetId);
            }
        }

        /// <summary>
        /// Returns the sheet-item row for this sheet and item, or null when the item is not on the
        /// sheet; if several rows match, only the first is returned.
        /// </summary>
        public v_SheetItem GetSheetItemForSheetWithItem(string SheetId, string ItemId)
        {
            lock (LockObject)
            {
                return _connection.Query<v_SheetItem>("SELECT si.* " +
                                               "FROM [v_SheetItem] si " +
                                                   "INNER JOIN [Item] i ON i.ItemId = si.ItemId " +
                                               "WHERE si.SheetId = ? AND i.ItemId = ? ", SheetId, ItemId).FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the selected-item rows matching all three of trial, location and user.
        /// </summary>
        public IEnumerable<SelectedLocationTrialItem> GetSelectedItems(string trialId, string locationId, string userId)
        {
            return _connection.Query<SelectedLocationTrialItem>(
                @"SELECT slti.*
                FROM [SelectedLocationTrialItem] slti
                WHERE slti.TrialId = ? AND slti.LocationId = ? AND slti.Userid = ?", trialId, locationId, userId);
        }

        /// <summary>
        /// Rebuilds the subitem rows of TrialItem from Item.ParentItemId. Returns only the number
        /// of rows inserted, not the number deleted.
        /// </summary>
        public int UpdateTrialItemSubitems()
        {
            lock (LockObject)
            {
                // DELETE all TrialItems that have IsSubitem set to 1, and
                _connection.Execute("DELETE FROM [TrialItem] WHERE IsSubitem = 1");

                // INSERT new rows in TrialItem for each Item record that's a subitem of a trial item, i.e. has ParentItemId set.
                const string sql = "INSERT INTO [TrialItem] " +
                                   "SELECT ti.TrialId, i.ItemId, ti.Sequence, 1 [IsSubitem], null [ETag], ti.ContextInformationId " +
                                   "FROM  [TrialItem] ti " +
                                   "INNER JOIN [Item] i ON i.ParentItemId = ti.ItemId ";

                return _connection.Execute(sql);
            }
        }

        /// <summary>
        /// Loads the extra-info row for the item and expands its JSON into Values; returns null
        /// when the item has no row. SingleOrDefault throws if more than one row has this ItemId.
        /// </summary>
        public ItemExtraInfo GetItemExtraInfo(string itemId)
        {
            lock (LockObject)
            {
                const string sql = "SELECT   ItemId,   ExtraInfoValuesJsonData,   ETag" +
                                   " FROM [ItemExtraInfo] WHERE ItemId = ? ";

                var itemExtraInfo = _connection.Query<ItemExtraInfo>(sql, itemId).SingleOrDefault();
                if (itemExtraInfo != null)
                {
                    var extraInfoValues = JsonConverter.Deserialize<ItemExtraInfoValue[]>(itemExtraInfo.ExtraInfoValuesJsonData);
                    // Values are sorted by Sequence, then by Key ignoring case with the invariant
                    // culture, so entries with equal sequence have a stable, culture-independent
                    // order.
                    itemExtraInfo.Values = extraInfoValues.OrderBy(x => x.Sequence)
                        .ThenBy(x => x.Key, StringComparer.InvariantCultureIgnoreCase)
                        .ToArray();
                }

                return itemExtraInfo;
            }
        }

        /// <summary>
        /// Checks display-name uniqueness only among items linked to the same trial. Passing the
        /// item's own id excludes it, so an edit that keeps the name still counts as unique; a null
        /// itemId checks a new item against every item in the trial.
        /// </summary>
        public bool IsItemDisplayNameUnique(string trialId, string itemId, string displayName)
        {
            if (trialId == null) throw new ArgumentNullException(nameof(trialId));

            lock (LockObject)
            {
                int count;
                if (itemId != null)
                {
                    count = _connection.ExecuteScalar<int>(@"SELECT COUNT(*)
                        FROM [Item] i
                        INNER JOIN [TrialItem] ti ON ti.ItemId = i.ItemId
                        WHERE ti.TrialId = ? AND i.ItemId <> ? AND i.DisplayName = ? ", trialId, itemId, displayName);
                }
                else
                {
                    count = _connection.ExecuteScalar<int>(@"SELECT COUNT(*)
                        FROM [Item] i
                        INNER JOIN [TrialItem] ti ON ti.ItemId = i.ItemId
                        WHERE ti.TrialId = ? AND i.DisplayName = ? ", trialId, displayName);
                }

                var isUnique = count == 0;
                return isUnique;
            }
        }

        /// <summary>
        /// Same check as IsItemDisplayNameUnique, but the scope is items sharing the parent item
        /// instead of items in a trial; a null itemId treats the name as belonging to a new
        /// subitem.
        /// </summary>
        public bool IsSubitemDisplayNameUnique(string parentItemId, string itemId, string displayValue)
        {
            if (parentItemId == null) throw new ArgumentNullException(nameof(parentItemId));

            lock (LockObject)
            {
                int count;
                if (itemId != null)
                {
                    count = _connection.ExecuteScalar<int>("SELECT COUNT(*) " +
                                                     "FROM [Item] " +
                                                     "WHERE ParentItemId = ? AND ItemId <> ? AND DisplayName = ?",
                        parentItemId, itemId, displayValue);
                }
                else
                {
                    count = _connection.ExecuteScalar<int>("SELECT COUNT(*) " +
                                                     "FROM [Item] " +
                                                     "WHERE ParentItemId = ? AND DisplayName = ?",
                        parentItemId, displayValue);
                }

                var isUnique = count == 0;
                return isUnique;
            }
        }

        /// <summary>
        /// A null barcode is always treated as unique and skips the query. Otherwise the barcode is
        /// compared against all items in the table, not only those of one trial, excluding itemId
        /// when one is given.
        /// </summary>
        public bool IsItemBarcodeUnique(string itemId, string barcode)
        {
            if (barcode == null)
                return true;

            lock (LockObject)
            {
                int count;
                if (itemId != null)
                {
                    count = _connection.ExecuteScalar<int>("SELECT COUNT(*) " +
                                                    "FROM [Item] " +
                                                    "WHERE ItemId <> ? AND Barcode = ?",
                        itemId, barcode);
                }
                else
                {
                    count = _connection.ExecuteScalar<int>("SELECT COUNT(*) " +
                                                    "FROM [Item] " +
                                                    "WHERE Barcode = ?",
                        barcode);
                }

                var isUnique = count == 0;
                return isUnique;
            }
        }

        /// <summary>
        /// Builds the location property view models for the trial: properties in the trial's
        /// location property set, with Sequence and IsReadOnly read from that set's
        /// PropertySetProperty rows. trialId is passed three times because three placeholders use
        /// it. Rows are ordered by Sequence in memory after the query.
        /// </summary>
        public IEnumerable<LocationPropertyViewModel> GetLocationPropertiesForTrial(string trialId)
        {
            lock (LockObject)
            {
                var properties = _connection.Query<LocationPropertyViewModel>(@"
                        SELECT 
                            p.PropertyId [PropertyId],
                            p.Name [Name],
                            p.PropertyTypeId [PropertyTypeId],
                            p.IsSingleValueProperty [IsSingleValueProperty],
                            (SELECT Sequence FROM PropertySetProperty psp INNER JOIN Trial t ON t.LocationPropertySetId = psp.PropertySetId WHERE t.TrialId = ? AND psp.PropertyId = p.PropertyId) Sequence,
                            (SELECT IsReadOnly FROM PropertySetProperty psp INNER JOIN Trial t ON t.LocationPropertySetId = psp.PropertySetId WHERE t.TrialId = ? AND psp.PropertyId = p.PropertyId) IsReadOnly,
                            p.ETag [ETag]
                        FROM Property p
                        WHERE p.PropertyId IN (
                                SELECT psp.PropertyId
                                FROM PropertySetProperty psp
                                INNER JOIN Trial t ON psp.PropertySetId = t.LocationPropertySetId
                                WHERE t.TrialId = ?
                            )", trialId, trialId, trialId)
                    .OrderBy(x => x.Sequence)
                    .ToArray();

                // Each property's constraints are loaded by a strategy picked from its
                // PropertyTypeId, and the strategy is given this context. C# locks are re-entrant
                // on the same thread, so context calls made by the strategy while this lock is
                // held do not block.
                foreach (var locationPropertyViewModel in properties)
                {
                    var strategy = GetGetPropertyConstraintsStrategy(locationPropertyViewModel.PropertyTypeId);
                    locationPropertyViewModel.Constraints =
                        strategy.GetPropertyConstraints(this, locationPropertyViewModel.PropertyId);
                }

                return properties;
            }
        }

    }
}
