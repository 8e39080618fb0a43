/*
 * Removes orphaned rows from the local SQLite store, stores and reads the service description sent
 * by the server, looks up application info values by database path, and queries context
 * information. Each cleanup method runs a fixed series of DELETE statements. Each failure is
 * logged and rethrown as DbContextException, and earlier deletes stay applied. Service information
 * is stored as one row with JSON text columns plus one SupportedFeature row per feature key.
 * IsFeatureSupported reads those rows, so the trial cleanup filter depends on the last
 * UpdateServiceInformation call. GetServiceInformation, EnsureSingleValuePropertyContainerExists
 * and the context information reads serialize on a static lock; the cleanup methods and
 * UpdateServiceInformation do not take it here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Models.Mapping;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using Newtonsoft.Json;
using SQLite;
using AppSetting = NORVEVIA.ObservationApi.Client.Core.Models.AppSetting;
using Location = NORVEVIA.ObservationApi.Client.Core.Models.Location;
using LocationOwner = NORVEVIA.ObservationApi.Client.Core.Models.LocationOwner;
using Photo = NORVEVIA.ObservationApi.Client.Core.Models.Photo;
using PropertyValueGroup = NORVEVIA.ObservationApi.Client.Core.Models.PropertyValueGroup;
using ServiceInformation = NORVEVIA.ObservationApiV3.DataTransferObjects.ServiceInformation;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public partial class DbContext : IDisposable
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Static, so one lock is shared by every DbContext instance in the process, not just this
        /// one.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Pairs the primary key columns of a sqlite-net table mapping with the columns to update,
        /// and exposes both arrays read-only as sequences.
        /// </summary>
        private class PrimaryKeyColumnMap
        {
            private readonly TableMapping.Column[] _primaryKeyColumns;
            private readonly TableMapping.Column[] _columnsToUpdate;

            public PrimaryKeyColumnMap(TableMapping.Column[] primaryKeyColumns, TableMapping.Column[] columnsToUpdate)
            {
                _primaryKeyColumns = primaryKeyColumns;
                _columnsToUpdate = columnsToUpdate;
            }

            public IEnumerable<TableMapping.Column> PrimaryKeyColumns => _primaryKeyColumns;

            public IEnumerable<TableMapping.Column> ColumnsToUpdate => _columnsToUpdate;
        }

        private class PragmaTableInfo
        {
            public string cid { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public string notnull { get; set; }
            public string dflt_value { get; set; }
            public int pk { get; set; }
        }

        /// <summary>
        /// Row shape for a raw query result; property names must match the selected column names
        /// for sqlite-net to fill them.
        /// </summary>
        public class TrialLocationRefinementSettingsResult
        {
            public string TrialId { get; set; }
            public string LocationId { get; set; }
            public string RefinementSettingsJson { get; set; }
        }

        /// <summary>
        /// Table names are the constraint type names. A new array is built on every access.
        /// </summary>
        public static string[] PropertyConstraintTableNames => new[]
            {
                nameof(Models.IntegerConstraints),
                nameof(Models.StringConstraints),
                nameof(Models.DecimalConstraints),
                nameof(Models.DatetimeConstraints),
                nameof(Models.CodeTableValueConstraints),
                nameof(Models.GpsConstraints)
            };

        /// <summary>
        /// Single-column result row carrying the id of an item property value.
        /// </summary>
        public class InsertItemPropertyValueCheckItemPropertyPropertyValueGroupConstraintResult
        {
            public string ItemPropertyValueId { get; set; }
        }

        /// <summary>
        /// Single-column result row carrying the id of a location property value.
        /// </summary>
        public class InsertLocationPropertyValueCheckLocationPropertyConstraintResult
        {
            public string LocationPropertyValueId { get; set; }
        }

        /// <summary>
        /// Query row for the local change flags of one property value, exposed through
        /// IPropertyValueLocalChangeState.
        /// </summary>
        public class PropertyValueLocalChangeStateResult : IPropertyValueLocalChangeState
        {
            public string PropertyValueId { get; set; }
            public bool IsNew { get; set; }
            public bool IsChanged { get; set; }
            public bool IsDeleted { get; set; }
        }

        /// <summary>
        /// Same flags as PropertyValueLocalChangeStateResult, keyed by location property value id.
        /// </summary>
        public class LocationPropertyValueLocalChangeStateResult : ILocationPropertyValueLocalChangeState
        {
            public string LocationPropertyValueId { get; set; }
            public bool IsNew { get; set; }
            public bool IsChanged { get; set; }
            public bool IsDeleted { get; set; }
        }

        public interface IPropertyValueLocalChangeState
        {
            string PropertyValueId { get; }
            bool IsNew { get; }
            bool IsChanged { get; }
            bool IsDeleted { get; }
        }

        public interface ILocationPropertyValueLocalChangeState
        {
            string LocationPropertyValueId { get; }
            bool IsNew { get; }
            bool IsChanged { get; }
            bool IsDeleted { get; }
        }

        /// <summary>
        /// Holds a trigger's name together with its script text.
        /// </summary>
        public class GetTriggerNameResult
        {
            public string TriggerName { get; set; }
            public string Script { get; set; }
        }

        /// <summary>
        /// Deletes in dependency order, and each statement relies on the ones before it. Trial
        /// users go first, then rows keyed by trials that lost all users, then locations and owners
        /// no longer linked, then trials, item extra info and property sets. Moving a step earlier
        /// leaves rows that only a later step would orphan.
        /// </summary>
        private void DeleteUnusedTrialsImpl()
        {
            // Overwritten by every step; only the log lines read it.
            var rowsAffected = -1;

            try
            {
                // A trial user survives while any Sheet or PropertyValueGroup still refers to its
                // trial. The trailing space lets the optional AND clause be appended.
                var query = new StringBuilder("DELETE FROM [TrialUser] " +
                    "WHERE NOT EXISTS (SELECT s.TrialId FROM [Sheet] s WHERE s.TrialId = [TrialUser].TrialId) AND NOT EXISTS (SELECT pvg.TrialId FROM [PropertyValueGroup] pvg WHERE pvg.TrialId = [TrialUser].TrialId) ");

                // Only when the server reports "sheets.add" are users that still allow adding
                // sheets kept. For example, AllowAddSheets = 1 with IsOutdated = 0 is kept, while
                // IsOutdated = 1 is deleted. Without the feature, the reference checks alone
                // decide.
                if (IsFeatureSupported("sheets.add"))
                {
                    query.Append("AND (AllowAddSheets = 0 OR IsOutdated)");
                }

                var queryString = query.ToString();

                rowsAffected = _connection.Execute(queryString);

                Log.Debug(m => m("deleted # {0} trial users", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete trial users"), ex);
                throw new DbContextException("unable to delete trial users", ex);
            }

            try
            {
                // Runs after the TrialUser delete, so items of trials that just lost their last
                // user are removed too.
                rowsAffected = _connection.Execute("DELETE FROM [TrialItem] WHERE NOT EXISTS (SELECT tu.TrialId FROM [TrialUser] tu WHERE tu.TrialId = [TrialItem]. TrialId)");
                Log.Debug(m => m("deleted # {0} trial items", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete trial items"), ex);
                throw new DbContextException("unable to delete trial items", ex);
            }

            try
            {
                rowsAffected = _connection.Execute(
                    "DELETE FROM [TrialLocation] WHERE NOT EXISTS (SELECT tu.TrialId FROM [TrialUser] tu WHERE tu.TrialId = [TrialLocation].TrialId) ");
                Log.Debug(m => m("deleted # {0} trial locations", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete trial locations"), ex);
                throw new DbContextException("unable to delete trial locations", ex);
            }

            try
            {
                rowsAffected = _connection.Execute(
                    "DELETE FROM [TrialLocationOwner] WHERE NOT EXISTS (SELECT tu.TrialId FROM [TrialUser] tu WHERE tu.TrialId = [TrialLocationOwner].TrialId) ");
                Log.Debug(m => m("deleted # {0} trial locationowners", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete trial locations"), ex);
                throw new DbContextException("unable to delete trial locations", ex);
            }

            try
            {
                // Depends on the TrialLocation delete above; values of locations no longer linked
                // to any trial are dropped before the locations themselves.
                rowsAffected =
                    _connection.Execute("delete from LocationPropertyValue where LocationId not in (select tl.LocationId from TrialLocation tl)");
                Log.Debug(m => m("deleted # {0} location property values", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete location property values"), ex);
                throw new DbContextException("unable to delete location property values", ex);
            }

            try
            {
                rowsAffected =
                    _connection.Execute("delete from Location where LocationId not in (select tl.LocationId from TrialLocation tl)");
                Log.Debug(m => m("deleted # {0} locations", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete locations"), ex);
                throw new DbContextException("unable to delete locations", ex);
            }

            try
            {
                // An owner is removed only when neither TrialLocationOwner nor Location references
                // it. Running after the Location delete lets owners of just-removed locations go
                // as well.
                rowsAffected = _connection.Execute(
                    "delete from LocationOwner where LocationOwnerId not in (select tlo.LocationOwnerId from TrialLocationOwner tlo) and LocationOwnerId not in (select l.LocationOwnerId from Location l)");
                Log.Debug(m => m("deleted # {0} location owners", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete locations"), ex);
                throw new DbContextException("unable to delete location owners", ex);
            }

            try
            {
                // Trials go after all dependent rows. The PropertySet step below checks the
                // remaining trials, so it must follow this one.
                rowsAffected = _connection.Execute("DELETE FROM [Trial] WHERE NOT EXISTS (SELECT tu.TrialId FROM [TrialUser] tu WHERE tu.TrialId = [Trial].TrialId) ");
                Log.Debug(m => m("deleted # {0} sheets", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete trials"), ex);
                throw new DbContextException("unable to delete trials", ex);
            }


            try
            {
                // Follows the TrialItem delete, so extra info of items that just left every trial
                // is also cleared.
                rowsAffected =
                    _connection.Execute("delete from ItemExtraInfo where ItemId not in (select ti.ItemId from TrialItem ti)");
                Log.Debug(m => m("deleted # {0} item extra info values", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete item extra info values"), ex);
                throw new DbContextException("unable to delete item extra info values", ex);
            }


            try
            {
                // A property set is kept if any remaining trial names it as its property set,
                // subitem property set or location property set.
                rowsAffected =
                    _connection.Execute("DELETE FROM [PropertySet] WHERE NOT EXISTS (" +
                                        "SELECT t.TrialId FROM [Trial] t WHERE [PropertySet].PropertySetId IN (t.PropertySetId, t.SubitemPropertySetId, t.LocationPropertySetId)" +
                                        ") ");
                Log.Debug(m => m("deleted # {0} propertysets", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete propertysets"), ex);
                throw new DbContextException("unable to delete propertysets  ", ex);
            }
        }

        /// <summary>
        /// Removes locally created locations (IsNew = 1) that no Sheet or PropertyValueGroup uses.
        /// Child rows in LocationPropertyValue and TrialLocation are deleted before the Location
        /// rows.
        /// </summary>
        private void DeleteUnusedLocations()
        {
            try
            {
                // Ids are inlined as SQL literals rather than bound parameters. Each id is wrapped
                // in single quotes with inner quotes doubled, so ab'c becomes 'ab''c'.
                var ids = _connection.Query<Location>("SELECT l.* FROM [Location] l " +
                                                      "WHERE l.LocationId NOT IN (SELECT s.LocationId FROM [Sheet] s)" +
                                                      "AND l.LocationId NOT IN (SELECT pvg.LocationId FROM [PropertyValueGroup] pvg WHERE pvg.LocationId IS NOT NULL)" +
                                                      "AND l.IsNew = 1")
                    .Select(l => '\'' + l.LocationId?.Replace("'", "''") + '\'').ToList();

                // Gives an IN list such as 'a', 'b' that the three deletes below reuse.
                var paramsString = string.Join(", ", ids);

                var query = "DELETE FROM [LocationPropertyValue] " +
                    "WHERE LocationId IN (" + paramsString + ")";

                var rowsAffected = _connection.Execute(query);
                Log.Debug(m => m("deleted # {0} location property values", rowsAffected));

                query = "DELETE FROM [TrialLocation] " +
                    "WHERE LocationId IN (" + paramsString + ")";

                rowsAffected = _connection.Execute(query);
                Log.Debug(m => m("deleted # {0} trial locations", rowsAffected));

                query = "DELETE FROM [Location] " +
                    "WHERE LocationId IN (" + paramsString + ")";

                rowsAffected = _connection.Execute(query);
                Log.Debug(m => m("deleted # {0} locations", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete locations"), ex);
                throw new DbContextException("unable to delete locations", ex);
            }
        }

        /// <summary>
        /// Same pattern as DeleteUnusedLocations for new location owners no Location refers to. The
        /// TrialLocationOwner links are removed before the owners.
        /// </summary>
        private void DeleteUnusedLocationOwners()
        {
            try
            {
                // Quotes each id the same way as DeleteUnusedLocations, doubling embedded single
                // quotes.
                var ids = _connection.Query<LocationOwner>("SELECT lo.* FROM [LocationOwner] lo " +
                                                      "WHERE lo.LocationOwnerId NOT IN (SELECT l.LocationOwnerId FROM [Location] l WHERE l.LocationOwnerId IS NOT NULL)" +
                                                      "AND lo.IsNew = 1")
                    .Select(l => '\'' + l.LocationOwnerId?.Replace("'", "''") + '\'').ToList();

                var paramsString = string.Join(", ", ids);

                var query = "DELETE FROM [TrialLocationOwner] " +
                            "WHERE LocationOwnerId IN (" + paramsString + ")";

                var rowsAffected = _connection.Execute(query);
                Log.Debug(m => m("deleted # {0} trial locationowners", rowsAffected));

                query = "DELETE FROM [LocationOwner] " +
                    "WHERE LocationOwnerId IN (" + paramsString + ")";

                rowsAffected = _connection.Execute(query);
                Log.Debug(m => m("deleted # {0} locationowners", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete location owners"), ex);
                throw new DbContextException("unable to delete location owners", ex);
            }
        }

        /// <summary>
        /// Clears ContextInformation rows no TrialItem points to, then Header rows no
        /// ContextInformationHeader row points to. Both statements share one try block, so a
        /// failure in either is reported as a context information failure.
        /// </summary>
        private void DeleteUnusedContextInformationRecords()
        {
            try
            {
                var rowsAffected =
                    _connection.Execute(
                        "DELETE FROM [ContextInformation] WHERE ContextInformationId NOT IN (select ti.ContextInformationId from TrialItem ti WHERE ti.ContextInformationId IS NOT NULL)");
                Log.Debug(m => m("deleted # {0} context information records", rowsAffected));

                rowsAffected =
                    _connection.Execute(
                        "DELETE FROM [Header] WHERE HeaderId NOT IN (select cih.HeaderId from ContextInformationHeader cih)");
                Log.Debug(m => m("deleted # {0} headers", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete context information records"), ex);
                throw new DbContextException("unable to delete context information records", ex);
            }
        }

        /// <summary>
        /// Orphan photos are those no ItemPropertyPhoto row references. The delegate is called for
        /// each one while its row still exists, so it can read the photo's data. If the delegate
        /// throws, no records are deleted. If no delegate is set, only a warning is logged and the
        /// records are still deleted.
        /// </summary>
        private void DeleteUnusedPhotos()
        {
            try
            {
                if (_deletePhotoFunction != null)
                {
                    // First delete files from disk
                    foreach (var photo in _connection.Query<Photo>("SELECT * FROM [Photo] " +
                                                                   "WHERE PhotoId NOT IN (SELECT ipp.PhotoId FROM [ItemPropertyPhoto] ipp) "))
                    {
                        _deletePhotoFunction(photo);
                    }
                }
                else
                {
                    Log.Warn(m => m("DeleteUnusedPhotos called without _deletePhotoFunction set in dbcontext"));
                }

                // Then delete records 
                var rowsAffected = _connection.Execute("DELETE FROM [Photo] " +
                                                       "WHERE PhotoId NOT IN (SELECT ipp.PhotoId FROM [ItemPropertyPhoto] ipp) ");
                Log.Debug(m => m("deleted # {0} photos", rowsAffected));
            }
            catch (Exception ex)
            {
                Log.Error(m => m("unable to delete photos"), ex);
                throw new DbContextException("unable to delete photos", ex);
            }
        }

        public static bool TryGetVersionString(string databasePath, out string versionString)
        {
            // The key looked up is the member name itself, produced by nameof.
            return TryGetApplicationInfoValue(databasePath, nameof(ApplicationInfoConstants.VersionString), out versionString);
        }

        public static bool TryGetDBVersionString(string databasePath, out string dbVersionString)
        {
            // Same lookup as TryGetVersionString, keyed by the DBVersionString member name.
            return TryGetApplicationInfoValue(databasePath, nameof(ApplicationInfoConstants.DBVersionString), out dbVersionString);
        }

        /// <summary>
        /// Opens a separate, short-lived DbContext on the given path, passing null as the second
        /// constructor argument, and disposes it on exit. The result is false with a null value
        /// when the lookup throws or when no ApplicationInfo row has that name.
        /// </summary>
        public static bool TryGetApplicationInfoValue(string databasePath, string applicationInfoName, out string applicationInfoValue)
        {
            using (var dbContext = new DbContext(databasePath, null))
            {
                ApplicationInfo applicationInfo;
                try
                {
                    applicationInfo = dbContext.Find<ApplicationInfo>(x => x.Name == applicationInfoName);
                }
                catch (Exception)
                {
                    applicationInfoValue = null;
                    return false;
                }

                if (applicationInfo != null)
                {
                    applicationInfoValue = applicationInfo.Value;
                    return true;
                }
            }

            applicationInfoValue = null;
            return false;
        }


        /// <summary>
        /// Replaces all stored service information: both tables are emptied before the mapped row
        /// and its features are written. Null ExtraInfoValues and AppSettings become empty arrays,
        /// so their JSON columns hold an empty array rather than null. SupportedVersions is
        /// serialized as mapped.
        /// </summary>
        public void UpdateServiceInformation(ServiceInformation serviceInformation)
        {
            if (serviceInformation == null) 
                throw new ArgumentNullException(nameof(serviceInformation));

            // Clearing first keeps at most one ServiceInformation row, which
            // GetServiceInformation's SingleOrDefault relies on.
            Execute("DELETE FROM [SupportedFeature]");
            Execute("DELETE FROM [ServiceInformation]");

            var dtoMapper = new DtoMapper();

            var dbMappedServiceInformation = dtoMapper.FromDto(serviceInformation);

            dbMappedServiceInformation.ExtraInfoValues = dbMappedServiceInformation.ExtraInfoValues ?? new ServiceExtraInfoValue[]{};
            dbMappedServiceInformation.AppSettings = dbMappedServiceInformation.AppSettings ?? new AppSetting[] { };
            dbMappedServiceInformation.ExtraInfoValuesJsonData =JsonConverter.Serialize(dbMappedServiceInformation.ExtraInfoValues);
            dbMappedServiceInformation.AppSettingsJsonData = JsonConverter.Serialize(dbMappedServiceInformation.AppSettings);

            dbMappedServiceInformation.SupportedVersionsJsonData = JsonConverter.Serialize(dbMappedServiceInformation.SupportedVersions);

            InsertOrReplace(dbMappedServiceInformation);

            // Each feature string becomes its own row with a fresh GUID id and the service id. The
            // positional VALUES list depends on the SupportedFeature column order.
            foreach (var supportedFeatureString in serviceInformation.SupportedFeatures)
            {
                Execute("INSERT INTO [SupportedFeature] VALUES (?, ?, ?)",
                    Guid.NewGuid().ToString(), serviceInformation.ServiceId, supportedFeatureString);
            }
        }

        /// <summary>
        /// Rebuilds the array properties from their JSON columns. Extra info values are sorted by
        /// Sequence, then by Key ignoring case. An empty or null JSON column leaves the property as
        /// loaded. Returns null when no row exists; more than one row makes SingleOrDefault throw.
        /// </summary>
        public Models.ServiceInformation GetServiceInformation()
        {
            lock (LockObject)
            {
                var serviceInformation = GetItems<Models.ServiceInformation>().SingleOrDefault();

                if (serviceInformation == null)
                    return null;

                if (!string.IsNullOrEmpty(serviceInformation.ExtraInfoValuesJsonData))
                {
                    var result = JsonConverter.Deserialize<ServiceExtraInfoValue[]>(serviceInformation.ExtraInfoValuesJsonData);
                    serviceInformation.ExtraInfoValues = result.OrderBy(x => x.Sequence)
                        .ThenBy(x => x.Key, StringComparer.InvariantCultureIgnoreCase)
                        .ToArray();
                }

                if (!string.IsNullOrEmpty(serviceInformation.AppSettingsJsonData))
                {
                    var result = JsonConverter.Deserialize<AppSetting[]>(serviceInformation.AppSettingsJsonData);
                    serviceInformation.AppSettings = result;
                }

                if (!string.IsNullOrEmpty(serviceInformation.SupportedVersionsJsonData))
                    serviceInformation.SupportedVersions = JsonConverter.Deserialize<string[]>(serviceInformation.SupportedVersionsJsonData);
                return serviceInformation;
            }
        }

        /// <summary>
        /// A missing setting counts as "false". The value is compared in lower case with "true", so
        /// "True" yields true and "yes" or "1" yield false.
        /// </summary>
        public bool GetLocationPropertyValuesAreUserOwnedAppSetting()
        {
            const string key = "locationpropertyvalues.ownedby.user";

            var serviceInformation = GetServiceInformation();
            var val = serviceInformation.GetAppSettingValue(key)?.ToLower() ?? bool.FalseString.ToLower();
            return val == bool.TrueString.ToLower();
        }

        /// <summary>
        /// Reflects the SupportedFeature rows written by the last UpdateServiceInformation.
        /// Duplicate keys still count as supported, since any count above zero returns true.
        /// </summary>
        public bool IsFeatureSupported(string key)
        {
            var result = ExecuteScalar<int>("SELECT COUNT(*) FROM [SupportedFeature] WHERE Key = ?", key);
            return result > 0;
        }

        /// <summary>
        /// Uses a fixed id, so repeated calls replace the same PropertyValueGroup row instead of
        /// adding more. The ETag is set to that same id.
        /// </summary>
        public void EnsureSingleValuePropertyContainerExists()
        {
            lock (LockObject)
            {
                _connection.InsertOrReplace(new PropertyValueGroup
                {
                    PropertyValueGroupId = SingleValuePropertyContainerId,
                    IsSingleValuePropertyContainer = true,
                    ETag = SingleValuePropertyContainerId
                });
            }
        }

        /// <summary>
        /// Resolves headers through the ContextInformationHeader link table for one context
        /// information id; the id is passed as a bound parameter.
        /// </summary>
        public List<Header> GetContextInformationHeaders(string contextInformationId)
        {
            lock (LockObject)
            {
                return _connection.Query<Header>(
                    $@"SELECT h.* FROM ContextInformationHeader cih INNER JOIN Header h ON (h.HeaderId = cih.HeaderId) WHERE cih.ContextInformationId = ?",
                    contextInformationId);
            }
        }

        /// <summary>
        /// Returns every item row stored for the given context information id.
        /// </summary>
        public List<ContextInformationItem> GetContextInformationItems(string contextInformationId)
        {
            lock (LockObject)
            {
                return _connection.Query<ContextInformationItem>(
                    $"SELECT cii.* FROM ContextInformationItem cii WHERE cii.ContextInformationId = ?", contextInformationId);
            }
        }

        /// <summary>
        /// Values are keyed by item id, not by context information id, so callers look them up per
        /// item returned by GetContextInformationItems.
        /// </summary>
        public List<ContextInformationValue> GetContextInformationValues(string contextInformationItemId)
        {
            lock (LockObject)
            {
                return _connection.Query<ContextInformationValue>(
                    $"SELECT civ.* FROM ContextInformationValue civ WHERE civ.ContextInformationItemId = ?", contextInformationItemId);
            }
        }

        /// <summary>
        /// Distinguishes deleting an item from deleting a subitem.
        /// </summary>
        private enum DeleteItemMode
        {
            Item,
            Subitem
        }
    }
}
