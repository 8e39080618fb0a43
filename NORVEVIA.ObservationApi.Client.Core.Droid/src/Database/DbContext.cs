/*
 * Wraps a sqlite-net SQLiteConnection with locked insert, lookup and delete operations for items,
 * locations, property values, sheets and photos. The constructor opens the database and enables
 * foreign keys. Per-data-type value and constraint strategy maps are built lazily, and virtual
 * hooks let a subclass add or replace entries. Most public methods hold LockObject for their whole
 * body and call one another, relying on C# locks being reentrant for the owning thread. SQLite
 * failures are rewrapped as DbContextException carrying the connection's last error text and
 * extended code, and photo cleanup runs as a Begin, per-photo Process, End sequence over a
 * per-user temp table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public partial class DbContext : IDisposable
    {
        public const string SingleValuePropertyContainerId = "d7b5e0f6-c858-414b-bf24-cb24029f45b1";

        /// <summary>
        /// Exposes the same connection to subclasses so their statements share the foreign-key
        /// setting and database file.
        /// </summary>
        protected SQLiteConnection Connection => _connection;

        /// <summary>
        /// Keys are data-type names such as "integer" or "gps". Each map is built on the first read
        /// of Value, not in the constructor.
        /// </summary>
        private readonly Lazy<Dictionary<string, IGetValueStrategy>> _lazyValueStrategyMap;
        private readonly Lazy<Dictionary<string, IGetPropertyConstraintsStrategy>> _lazyPropertyConstraintsStrategyMap;
        private readonly SQLiteConnection _connection;
        private readonly Dictionary<Type, PrimaryKeyColumnMap> _primaryKeyColumnMappings
            = new Dictionary<Type, PrimaryKeyColumnMap>();

        /// <summary>
        /// Optional callback supplied by the caller; it is null when the constructor's default is
        /// used.
        /// </summary>
        private readonly Action<Photo> _deletePhotoFunction;

        public DbContext(string databasePath, Action<Photo> deletePhotoFunction = null)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks flag, so DateTime columns
            // hold tick counts. This is why AddQueryParameter binds dateTime.Value.Ticks rather
            // than the DateTime itself.
            _connection = new SQLiteConnection(databasePath, true);

            // The next statement needs to be executed because some SQL statements use the ON DELETE CASCADE construct, which
            // only works if foreign_keys support has been activated.
            _connection.Execute("PRAGMA foreign_keys=ON;");

            // The factories run on first access, after construction has finished, so an overriding
            // RegisterCustomValueStrategies or RegisterCustomConstraintsStrategies already sees
            // fully initialised subclass fields.
            _lazyValueStrategyMap =
                new Lazy<Dictionary<string, IGetValueStrategy>>(CreateValueStrategyMap);
            _lazyPropertyConstraintsStrategyMap =
                new Lazy<Dictionary<string, IGetPropertyConstraintsStrategy>>(CreatePropertyConstraintsStrategyMap);
            _deletePhotoFunction = deletePhotoFunction;
        }

        /// <summary>
        /// Built-in entries are added first, then the subclass hook fills a separate map that is
        /// copied in with the indexer. A custom entry with an existing key, for example "string",
        /// therefore replaces the built-in strategy instead of throwing a duplicate-key error.
        /// </summary>
        private Dictionary<string, IGetValueStrategy> CreateValueStrategyMap()
        {
            var dictionary = new Dictionary<string, IGetValueStrategy>
            {
                { "integer", new GenericGetValueStrategy<IIntegerValue>() },
                { "string", new GenericGetValueStrategy<IStringValue>() },
                { "boolean", new GenericGetValueStrategy<IBooleanValue>() },
                { "datetime", new GenericGetValueStrategy<IDatetimeValue>() },
                { "decimal", new GenericGetValueStrategy<IDecimalValue>() },
                { "gps", new GenericGetValueStrategy<IGpsValue>() },
                { "codetablevalue", new GenericGetValueStrategy<ICodeTableValueValue>() },
            };

            // wire up additional data types
            var strategyMap = new Dictionary<string, IGetValueStrategy>();
            RegisterCustomValueStrategies(strategyMap);
            foreach (var kvp in strategyMap)
            {
                dictionary[kvp.Key] = kvp.Value;
            }

            return dictionary;
        }

        /// <summary>
        /// Merges the same way as CreateValueStrategyMap, so custom entries override built-in ones.
        /// "boolean" and "datetime" map to the shared null strategy. Only "codetablevalue" passes
        /// true to its generic strategy.
        /// </summary>
        private Dictionary<string, IGetPropertyConstraintsStrategy> CreatePropertyConstraintsStrategyMap()
        {
            var dictionary = new Dictionary<string, IGetPropertyConstraintsStrategy>
            {
                { "integer", new GenericGetPropertyConstraintsStrategy<IntegerConstraints>(false) },
                { "string", new GenericGetPropertyConstraintsStrategy<StringConstraints>(false) },
                { "decimal", new GenericGetPropertyConstraintsStrategy<DecimalConstraints>(false) },
                { "boolean", NullGetPropertyConstraintsStrategy.Instance },
                { "datetime", NullGetPropertyConstraintsStrategy.Instance },
                { "gps", new GenericGetPropertyConstraintsStrategy<GpsConstraints>(false) },
                { "codetablevalue", new GenericGetPropertyConstraintsStrategy<CodeTableValueConstraints>(true) },
            };

            // wire up additional data types
            var strategyMap = new Dictionary<string, IGetPropertyConstraintsStrategy>();
            RegisterCustomConstraintsStrategies(strategyMap);
            foreach (var kvp in strategyMap)
            {
                dictionary[kvp.Key] = kvp.Value;
            }

            return dictionary;
        }

        /// <summary>
        /// No-op extension point, called once inside the lazy value-map factory; entries added here
        /// win over built-in keys.
        /// </summary>
        protected virtual void RegisterCustomValueStrategies(IDictionary<string, IGetValueStrategy> strategyMap)
        {
        }

        /// <summary>
        /// No-op extension point, called once inside the lazy constraints-map factory; entries
        /// added here win over built-in keys.
        /// </summary>
        protected virtual void RegisterCustomConstraintsStrategies(IDictionary<string, IGetPropertyConstraintsStrategy> strategyMap)
        {
        }

        /// <summary>
        /// Public no-op hook that receives a context instance; the base class creates no tables.
        /// </summary>
        public virtual void CreateCustomValueTables(DbContext dbContext)
        {
        }

        /// <summary>
        /// Delegates to sqlite-net's Find with an expression predicate, which yields the first
        /// matching row or default(T), null for reference types. Callers in this class test the
        /// result for null.
        /// </summary>
        public T Find<T>(Expression<Func<T, bool>> predicate) where T : new()
        {
            lock (LockObject)
            {
                return _connection.Find<T>(predicate);
            }
        }

        public int Insert(object obj)
        {
            // The null check runs before the lock is taken, so a null argument never contends for
            // LockObject.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            lock (LockObject)
            {
                return InsertImpl(obj);

            }
        }

        /// <summary>
        /// Turns a SQLiteException into a DbContextException naming the CLR type. The error text is
        /// read straight away in the catch block, before any other statement on the connection can
        /// replace the last error.
        /// </summary>
        private int InsertImpl(object obj)
        {
            try
            {
                return _connection.Insert(obj);
            }
            catch (SQLiteException ex)
            {
                var objectType = obj.GetType();
                throw new DbContextException($"unable to insert '{objectType}': {SafeGetErrorMessage()}", ex);
            }
        }

#pragma warning disable CA2200
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types")]
        public string SafeGetErrorMessage()
        {
            // Combines the last error message and extended code. Both helpers return null on any
            // failure, and a null interpolates as empty text, so the result is never null. If both
            // reads fail the result is "[]"; if only the message is missing it is "[code]".
            var errorMessage = SafeGetErrmsgImpl();
            var extendedErrorCode = SafeGetExtendedErrCodeImpl();
            if (string.IsNullOrEmpty(errorMessage))
            {
                return $"[{extendedErrorCode}]";
            }

            return $"{errorMessage} [{extendedErrorCode}]";
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types")]
        private string SafeGetErrmsgImpl()
        {
            try
            {
                return SQLite3.GetErrmsg(_connection.Handle);
            }
            catch
            {
                return null;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1031:Do not catch general exception types")]
        private string SafeGetExtendedErrCodeImpl()
        {
            try
            {
                // Resolves the code in three tiers. A name from SQLite3.ExtendedResult gives "Name
                // (n)". Failing that, a name from the primary SQLite3.Result enum gives "Name
                // (n)". Failing both, the result is the bare number "n". Enum.GetName returns null
                // for undefined values, which drives the fall-through.
                var result = SQLite3.ExtendedErrCode(_connection.Handle);
                var resultName = System.Enum.GetName(typeof(SQLite3.ExtendedResult), result);
                if (!string.IsNullOrEmpty(resultName))
                {
                    return $"{resultName} ({(int)result})";
                }

                resultName = System.Enum.GetName(typeof(SQLite3.Result), (int)result);
                if (!string.IsNullOrEmpty(resultName))
                {
                    return $"{resultName} ({(int)result})";
                }

                return $"{(int)result}";
            }
            catch
            {
                return null;
            }
        }
#pragma warning restore CA2200

        /// <summary>
        /// Takes the lock, and Insert takes it again on the same thread. Because lock is reentrant
        /// this nests rather than deadlocking, provided LockObject yields the same object.
        /// </summary>
        public int InsertItem(Item item)
        {
            lock (LockObject)
            {
                return Insert(item);
            }
        }

        public int InsertTrialItem(TrialItem trialItem)
        {
            lock (LockObject)
            {
                return Insert(trialItem);
            }
        }

        /// <summary>
        /// The Item row must be inserted first, because the following SELECT finds it by ItemId and
        /// joins it to its parent through ParentItemId.
        /// </summary>
        public int InsertSubitem(Item item)
        {
            lock (LockObject)
            {
                Insert(item);

                // Copies every TrialItem row of the parent item to the new subitem, keeping
                // TrialId, Sequence and ContextInformationId, setting IsSubitem to 1 and ETag to
                // NULL. A parent in two trials yields two rows; a parent in none yields zero.
                // There is no column list, so the SELECT order must match the TrialItem table's
                // column order.
                var sql = @"INSERT INTO [TrialItem] "
                          + @"SELECT ti.TrialId, i.ItemId, ti.Sequence, 1 IsSubitem, NULL ETag, ti.ContextInformationId "
                          + @"FROM Item i "
                          + @" INNER JOIN Item i2 ON i2.ItemId = i.ParentItemId "
                          + @" INNER JOIN TrialItem ti ON ti.ItemId = i2.ItemId "
                          + @"WHERE i.ItemId = ? ";

                return Execute(sql, item.ItemId);
            }
        }

        public bool TryGetLocationPropertyValue(
            LocationPropertyValue propertyValue, out string locationPropertyValueId)
        {
            lock (LockObject)
            {
                // Starts with "WHERE 1 = 1" so every added condition can begin with "AND" whatever
                // the number of conditions.
                var qsb = new StringBuilder("SELECT lpv.LocationPropertyValueId FROM [LocationPropertyValue] lpv WHERE 1 = 1 ");
                var args = new List<dynamic>();

                // The calls nest so conditions are appended in the order LocationId, PropertyId,
                // OwnerUserId. Each helper appends its placeholder and its argument together,
                // which keeps the ? positions and the args list aligned.
                var sql = AddQueryParameter(
                   AddQueryParameter(AddQueryParameter(qsb, args, nameof(LocationPropertyValue.LocationId), propertyValue.LocationId), args,
                       nameof(LocationPropertyValue.PropertyId), propertyValue.PropertyId),
                   args, nameof(LocationPropertyValue.OwnerUserId), propertyValue.OwnerUserId).ToString();

                var sqlArgs = args.ToArray();
                locationPropertyValueId = ExecuteScalar<string>(sql, sqlArgs);

                // A null scalar result means no matching row, which is what makes the method
                // return false.
                return locationPropertyValueId != null;
            }
        }

        public bool TryGetPropertyValueGroupId(IPropertyValueGroupBusinessKey businessKey, out string propertyValueGroupId)
        {
            lock (LockObject)
            {
                // Matches all six business-key columns. Null parts become IS NULL so a missing
                // value matches only a stored NULL, since "= NULL" never matches in SQL. For
                // example, StartDateTime set, EndDateTime null and the rest set gives "AND
                // StartDateTime = ? AND EndDateTime IS NULL AND TrialId = ? ..." with args [ticks,
                // trialId, ...].
                var qsb = new StringBuilder(
                    "SELECT pvg.PropertyValueGroupId FROM [PropertyValueGroup] pvg WHERE 1 = 1 ");
                var args = new List<dynamic>();
                var sb = AddQueryParameter(
                    AddQueryParameter(
                        AddQueryParameter(
                            AddQueryParameter(
                                AddQueryParameter(
                                    AddQueryParameter(qsb, args,
                                        nameof(IPropertyValueGroupBusinessKey.StartDateTime), businessKey.StartDateTime), args,
                                    nameof(IPropertyValueGroupBusinessKey.EndDateTime), businessKey.EndDateTime), args,
                                "TrialId", businessKey.TrialId), args,
                            "LocationId", businessKey.LocationId), args, "UserId", businessKey.UserId), args,
                    "Reference", businessKey.Reference);

                // Restricts the match to ordinary groups, so a single-value container with the
                // same key is never returned.
                sb.Append("AND pvg.IsSingleValuePropertyContainer = 0 ");

                var sql = sb.ToString();
                var sqlArgs = args.ToArray();

                propertyValueGroupId = ExecuteScalar<string>(sql, sqlArgs);
                return propertyValueGroupId != null;
            }
        }

        public bool TryGetSheetForPropertyValueGroup(string propertyValueGroupId, string userId, out string sheetId)
        {
            lock (LockObject)
            {
                var sql =
                    "SELECT sheet.SheetId FROM [Sheet] sheet WHERE PropertyValueGroupId = ?"
                    + "AND UserId = ?";

                sheetId = ExecuteScalar<string>(sql, propertyValueGroupId, userId);
                return sheetId != null;
            }
        }

        /// <summary>
        /// Binds ticks because the connection stores DateTime values as ticks. A bound DateTime
        /// would not compare equal to the stored integer.
        /// </summary>
        private static StringBuilder AddQueryParameter(
            StringBuilder sb, ICollection<dynamic> args, string columnName, DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                sb = sb.Append("AND " + columnName + " = ? ");
                args.Add(dateTime.Value.Ticks);
            }
            else
            {
                sb = sb.Append("AND " + columnName + " IS NULL ");
            }

            return sb;
        }

        /// <summary>
        /// A string is bound as-is. Only null, not an empty string, switches to IS NULL.
        /// </summary>
        private static StringBuilder AddQueryParameter(
            StringBuilder sb, ICollection<dynamic> args, string columnName, string value)
        {
            if (value != null)
            {
                sb = sb.Append("AND " + columnName + " = ? ");
                args.Add(value);
            }
            else
            {
                sb = sb.Append("AND " + columnName + " IS NULL ");
            }

            return sb;
        }

        public int InsertPropertyValueGroup(PropertyValueGroup propertyValueGroup)
        {
            // PropertyValueGroup is passed where a business key is expected, so two groups collide
            // when all six key columns match, counting nulls as equal.
            if (TryGetPropertyValueGroupId(propertyValueGroup, out _))
            {
                throw new DbContextException("a property-value-group with the same business key already exists");
            }

            lock (LockObject)
            {
                return Insert(propertyValueGroup);
            }
        }

        public int InsertSheet(Sheet sheet)
        {
            lock (LockObject)
            {
                return Insert(sheet);
            }
        }

        /// <summary>
        /// Returns 1 when only the location is inserted and 2 when the trial link is also added.
        /// The link is made only for a non-blank trialId and only after exactly one location row
        /// was inserted; Insert throws on SQLite failures rather than returning 0.
        /// </summary>
        public int InsertLocation(Location location, string trialId = null)
        {
            int retVal = 0;

            lock (LockObject)
            {
                retVal += Insert(location);

                if (!string.IsNullOrWhiteSpace(trialId) && retVal == 1)
                {
                    var trialLocation = new TrialLocation()
                    {
                        TrialId = trialId,
                        LocationId = location.LocationId
                    };

                    retVal += Insert(trialLocation);
                }
            }

            return retVal;
        }
        /// <summary>
        /// Follows the same pattern as InsertLocation: 1 for the owner alone, 2 when a
        /// TrialLocationOwner link is added for a non-blank trialId.
        /// </summary>
        public int InsertLocationOwner(LocationOwner locationOwner, string trialId = null)
        {
            int retVal = 0;

            lock (LockObject)
            {
                retVal += Insert(locationOwner);

                if (!string.IsNullOrWhiteSpace(trialId) && retVal == 1)
                {
                    var trialLocationOwner = new TrialLocationOwner()
                    {
                        TrialId = trialId,
                        LocationOwnerId = locationOwner.LocationOwnerId
                    };

                    retVal += Insert(trialLocationOwner);
                }
            }

            return retVal;
        }

        public int DeleteItem(string itemId)
        {
            return DeleteItemImpl(itemId, DeleteItemMode.Item);
        }

        public int DeleteSubitem(string itemId)
        {
            return DeleteItemImpl(itemId, DeleteItemMode.Subitem);
        }

        /// <summary>
        /// Checks run before anything is deleted: the item exists, it matches the mode (parent item
        /// or subitem), it was added locally (IsNew), and, for a parent, it has no subitems. Any
        /// failed check throws DbContextException with no rows changed.
        /// </summary>
        private int DeleteItemImpl(string itemId, DeleteItemMode mode)
        {
            lock (LockObject)
            {
                int rowsAffected = 0;

                var itemTypeLabel = (mode == DeleteItemMode.Subitem ? "sub" : "") + "item";

                var item = Find<Item>(x => x.ItemId == itemId);
                if (item == null)
                {
                    throw new DbContextException(itemTypeLabel + " not found");
                }

                if (mode == DeleteItemMode.Item && !item.IsParentItem)
                {
                    throw new DbContextException("only (parent)items can be deleted");
                }

                if (mode == DeleteItemMode.Subitem && !item.IsSubitem)
                {
                    throw new DbContextException("only subitems can be deleted");
                }

                if (!item.IsNew)
                {
                    throw new DbContextException("only locally added " + itemTypeLabel + "s can be deleted");
                }

                if (mode == DeleteItemMode.Item)
                {
                    var subitemCount = _connection.ExecuteScalar<int>(
                        "SELECT COUNT(*) FROM [Item] i "
                        + "WHERE i.ParentItemId = ? ", itemId);

                    if (subitemCount > 0)
                    {
                        throw new DbContextException("only (parent)items with no subitems can be deleted");
                    }
                }

                // Dependent rows are removed before the Item row itself, since foreign keys are
                // enforced on this connection. The steps are separate statements, so a failure in
                // a later step leaves earlier deletions in place.
                try
                {
                    rowsAffected = _connection.Execute(
                        "DELETE FROM ItemPropertyValue WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} property values", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete property values"), ex);
                    throw new DbContextException("unable to delete property values", ex);
                }

                try
                {
                    rowsAffected = _connection.Execute(
                        "DELETE FROM ItemPropertyPhoto WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} item property photos", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                try
                {
                    rowsAffected = _connection.Execute(
                        "DELETE FROM TrialItem WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} trial items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete trial items"), ex);
                    throw new DbContextException("unable to delete trial items", ex);
                }

                // delete unused photos
                DeleteUnusedPhotos();

                try
                {
                    rowsAffected = _connection.Execute(
                            "DELETE FROM Item WHERE ItemId = ?", itemId);
                    Log.Debug(m => m("deleted # {0} items", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete items"), ex);
                    throw new DbContextException("unable to delete items", ex);
                }

                // Holds only the count from the final Item delete, normally 1, not the total
                // across all steps.
                return rowsAffected;
            }
        }

        public int InsertItemPropertyValue(ItemPropertyValue propertyValue)
        {
            lock (LockObject)
            {
                // Validation runs before the insert, under the same lock.
                ValidateValueContainer(propertyValue, propertyValue.PropertyId);

                int ret;

                try
                {
                    ret = Insert(propertyValue);
                }
                catch (DbContextException ex)
                {
                    // On a constraint violation, each referenced row is looked up in turn: Item,
                    // Property, PropertyValueGroup, then User. The first missing one is reported
                    // as "Type (id: '...') not found" with the original exception as inner. If all
                    // exist, "throw;" rethrows the original exception with its stack intact.
                    if (ex.InnerException is SQLiteException sqLiteException
                        && sqLiteException.Result == SQLite3.Result.Constraint)
                    {
                        AssertEntityExists<Item>(x => x.ItemId == propertyValue.ItemId, propertyValue.ItemId, ex);
                        AssertEntityExists<Property>(x => x.PropertyId == propertyValue.PropertyId, propertyValue.PropertyId, ex);
                        AssertEntityExists<PropertyValueGroup>(x => x.PropertyValueGroupId == propertyValue.PropertyValueGroupId, propertyValue.PropertyValueGroupId, ex);
                        AssertEntityExists<User>(x => x.UserId == propertyValue.UserId, propertyValue.UserId, ex);
                    }

                    throw;
                }

                if (ret > 0)
                {
                    Log.Debug(m => m("Inserted property value with id '{0}'", propertyValue.ItemPropertyValueId));
                }

                return ret;
            }
        }

        public int InsertLocationPropertyValue(LocationPropertyValue propertyValue)
        {
            lock (LockObject)
            {
                // The duplicate check and the insert run under one lock, so a concurrent caller on
                // another thread cannot slip a matching row in between them.
                if (TryGetLocationPropertyValue(propertyValue, out _))
                {
                    throw new DbContextException("a property-value-group with the same business key already exists");
                }

                ValidateValueContainer(propertyValue, propertyValue.PropertyId);

                int result;

                try
                {
                    result = Insert(propertyValue);
                }
                catch (DbContextException ex)
                {
                    // Same diagnosis as for item values. The User table is checked twice, first
                    // for UserId and then for OwnerUserId, so a missing owner is reported with its
                    // own id.
                    if (ex.InnerException is SQLiteException sqLiteException
                        && sqLiteException.Result == SQLite3.Result.Constraint)
                    {
                        AssertEntityExists<Location>(x => x.LocationId == propertyValue.LocationId, propertyValue.LocationId, ex);
                        AssertEntityExists<Property>(x => x.PropertyId == propertyValue.PropertyId, propertyValue.PropertyId, ex);
                        AssertEntityExists<User>(x => x.UserId == propertyValue.UserId, propertyValue.UserId, ex);
                        AssertEntityExists<User>(x => x.UserId == propertyValue.OwnerUserId, propertyValue.OwnerUserId, ex);
                    }

                    throw;
                }

                if (result > 0)
                {
                    Log.Debug(m => m("Inserted location property value with id '{0}'", propertyValue.LocationPropertyValueId));
                }

                return result;
            }
        }

        /// <summary>
        /// Find takes the lock itself, which is reentrant for callers that already hold it. When an
        /// inner exception is given it is attached, so the SQLite cause stays available.
        /// </summary>
        private void AssertEntityExists<TTable>(Expression<Func<TTable, bool>> predicate, string id, Exception innerException = null)
            where TTable : new()
        {
            var entity = Find(predicate);
            if (entity != null)
            {
                return;
            }

            if (innerException != null)
            {
                throw new DbContextException(typeof(TTable).Name + " (id: '" + id + "') not found", innerException);
            }

            throw new DbContextException(typeof(TTable).Name + " (id: '" + id + "') not found");
        }

        /// <summary>
        /// First step of photo cleanup for one user. It snapshots every ItemPropertyPhoto row that
        /// no longer needs uploading and is still shown on one of the user's sheets, either through
        /// the sheet's property-value group or because the property is single-value. The user id is
        /// bound twice: first as the temp row's UserId column, then as the sheet filter. Returns
        /// the number of rows added.
        /// </summary>
        public int BeginProcessItemPropertyPhotos(string userId)
        {
            lock (LockObject)
            {
                return _connection.Execute(
                    "INSERT INTO ProcessItemPropertyPhotoTempTable "
                    + "SELECT ?, ipp.ItemId, ipp.PropertyId, ipp.PropertyValueGroupId, ipp.PhotoId "
                    + "FROM ItemPropertyPhoto ipp "
                    + "WHERE NOT ipp.PhotoNeedsToBeUploaded "
                    + " AND EXISTS ( "
                    + "  SELECT * FROM v_Sheet s"
                    + "  INNER JOIN PropertySetProperty psp ON (psp.PropertySetId = s.PropertySetId) "
                    + "  INNER JOIN Property p ON (p.PropertyId = psp.PropertyId) "
                    + "  INNER JOIN v_SheetItem si ON (si.SheetId = s.SheetId) "
                    + "  WHERE s.UserId = ? "
                    + "  AND (s.PropertyValueGroupId = ipp.PropertyValueGroupId OR p.IsSingleValueProperty = 1) "
                    + "  AND si.ItemId = ipp.ItemId "
                    + "  AND psp.PropertyId = ipp.PropertyId "
                    + " )",
                    userId, userId);
            }
        }

        /// <summary>
        /// Removes one snapshot row, marking that photo as kept. Every key column must match
        /// exactly, so the values must equal those copied by BeginProcessItemPropertyPhotos.
        /// Returns 0 when no row matched.
        /// </summary>
        public int ProcessItemPropertyPhoto(
            string userId,
            string itemId,
            string propertyId,
            string propertyValueGroupId,
            string photoId)
        {
            lock (LockObject)
            {
                return _connection.Execute(
                    "DELETE FROM ProcessItemPropertyPhotoTempTable "
                    + "WHERE UserId = ? AND ItemId = ? AND PropertyId = ? "
                    + "AND PropertyValueGroupId = ? AND PhotoId = ? ",
                    userId, itemId, propertyId, propertyValueGroupId, photoId);
            }
        }

        /// <summary>
        /// Final step: every snapshot row still left for the user was not passed to
        /// ProcessItemPropertyPhoto, so its ItemPropertyPhoto link is deleted one row at a time.
        /// Then unused photos are cleared and the user's temp rows are removed. Rows of other users
        /// are untouched because every statement filters on UserId.
        /// </summary>
        public void EndProcessItemPropertyPhotos(string userId)
        {
            lock (LockObject)
            {
                int rowsAffected;

                try
                {
                    var recordsDeletedCount = 0;

                    // The rows are read into a list before the loop, so the deletes inside it do
                    // not disturb the result being iterated.
                    var processItemPropertyPhotos = _connection.Query<ProcessItemPropertyPhotoTempTable>(
                        "SELECT * FROM ProcessItemPropertyPhotoTempTable "
                        + "WHERE UserId = ?", userId);

                    foreach (var processItemPropertyPhoto in processItemPropertyPhotos)
                    {
                        rowsAffected = _connection.Execute(
                            "DELETE FROM ItemPropertyPhoto "
                            + "WHERE ItemId = ? AND PropertyId= ? "
                            + "AND PropertyValueGroupId = ? AND PhotoId = ?",
                            processItemPropertyPhoto.ItemId,
                            processItemPropertyPhoto.PropertyId,
                            processItemPropertyPhoto.PropertyValueGroupId,
                            processItemPropertyPhoto.PhotoId);

                        recordsDeletedCount += rowsAffected;
                    }

                    Log.Debug(m => m("deleted # {0} item property photos", recordsDeletedCount));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete item property photos"), ex);
                    throw new DbContextException("unable to delete item property photos", ex);
                }

                // delete unused photos
                DeleteUnusedPhotos();

                try
                {
                    // Clears the user's snapshot so a later BeginProcessItemPropertyPhotos starts
                    // from an empty set for that user.
                    rowsAffected = _connection.Execute(
                        "delete from ProcessItemPropertyPhotoTempTable "
                        + "where UserId = ?", userId);

                    Log.Debug(m => m("deleted process item property photo temp table", rowsAffected));
                }
                catch (Exception ex)
                {
                    Log.Error(m => m("unable to delete process item property photo temp table"), ex);
                    throw new DbContextException("unable to delete process item property photo temp table", ex);
                }
            }
        }
    }
}
