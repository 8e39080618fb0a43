/*
 * Writes server-supplied item and location property values into the local SQLite database and
 * answers a few per-user questions about sheets, trials and item extra info. Each public Process
 * method takes LockObject, turns foreign-key enforcement off, then runs its Begin step, the
 * matching Impl method and its End step, and turns enforcement back on. Each Impl method prepares
 * raw insert, update and delete statements once and reuses them for the whole batch. Every
 * incoming id is first deleted from a per-user temp table; then each value is looked up locally
 * and either inserted, or updated only when the local row carries no new, changed or deleted flag.
 * An insert that hits a unique constraint falls back to matching the row by its natural key, and
 * any remaining failure ends in a DbContextException from RaiseErrorException.
 */
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using SQLite;
using SQLitePCL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
	public partial class DbContext : IDisposable
	{
		/// <summary>
		/// Called only from ProcessLocationPropertyValues, which holds LockObject and runs this
		/// between BeginProcessLocationPropertyValues and EndProcessLocationPropertyValues. All
		/// temp-table deletes finish before the first insert or update. Each array slot is set to
		/// null once its value is handled, so the caller's array holds only nulls afterwards.
		/// </summary>
		private void ProcessLocationPropertyValuesImpl(string userId, LocationPropertyValue[] locationPropertyValues)
		{
			sqlite3_stmt insertStatement;
			sqlite3_stmt updateStatement;
			sqlite3_stmt deleteStatement;

			using (Log.TimedDebugLog(ms => $"statements prepared in {ms} ms"))
			{
				// SQLite numbers named parameters by their first appearance. The id is therefore
				// parameter 1 and the other 19 columns follow in the listed order.
				// InsertLocationPropertyValueImpl binds the id at 1 and hands the running index to
				// BindLocationPropertyValueToStatement, so reordering these columns means changing
				// that binder too.
				insertStatement = SQLite3.Prepare2(_connection.Handle, "INSERT INTO [LocationPropertyValue] (LocationPropertyValueId, LocationId, PropertyId, UserId, OwnerUserId, ObservationDateTime, IsNew, IsChanged, IsDeleted, OriginalValueJson, ETag, Integer, String, Decimal, Datetime, Latitude, Longitude, CodeTableValueId, Boolean, Discriminator) VALUES (@LocationPropertyValueId, @LocationId, @PropertyId, @UserId, @OwnerUserId, @ObservationDateTime, @IsNew, @IsChanged, @IsDeleted, @OriginalValueJson, @ETag, @Integer, @String, @Decimal, @Datetime, @Latitude, @Longitude, @CodeTableValueId, @Boolean, @Discriminator)");
				// Here the row id comes last, as parameter 20 (@LocationPropertyValueIdToUpdate).
				// The SET columns are parameters 1–19, in the same order as insert columns 2–20.
				updateStatement = SQLite3.Prepare2(_connection.Handle, "UPDATE [LocationPropertyValue] SET LocationId = @LocationId, PropertyId = @PropertyId, UserId = @UserId, OwnerUserId = @OwnerUserId, ObservationDateTime = @ObservationDateTime, IsNew = @IsNew, IsChanged = @IsChanged, IsDeleted = @IsDeleted, OriginalValueJson = @OriginalValueJson, ETag = @ETag, Integer = @Integer, String = @String, Decimal = @Decimal, Datetime = @Datetime, Latitude = @Latitude, Longitude = @Longitude, CodeTableValueId = @CodeTableValueId, Boolean = @Boolean, Discriminator = @Discriminator WHERE LocationPropertyValueId = @LocationPropertyValueIdToUpdate");
				// Matches one temp-table row by both the user and the value id. The two parameters
				// are bound positionally as 1 and 2 below.
				deleteStatement = SQLite3.Prepare2(_connection.Handle, "DELETE FROM [ProcessLocationPropertyValueTempTable] WHERE UserId = @UserId AND LocationPropertyValueId = @LocationPropertyValueId");
			}

			try
			{
				using (Log.TimedDebugLog(ms => $"removed location property values from temp table in {ms} ms"))
				{
					foreach (var processPropertyValue in locationPropertyValues)
					{
						// Both parameters are rebound on every pass. Reset after Step lets the
						// same prepared statement run again for the next value.
						SQLite3.BindText(deleteStatement, 1, userId, -1, IntPtr.Zero);
						SQLite3.BindText(deleteStatement, 2, processPropertyValue.LocationPropertyValueId, -1, IntPtr.Zero);
						SQLite3.Step(deleteStatement);
						SQLite3.Reset(deleteStatement);
					}
				}

				using (Log.TimedDebugLog(ms => $"inserted/updated location property values in {ms} ms"))
				{
					for (var i = 0; i < locationPropertyValues.Length; i++)
					{
						var locationPropertyValue = locationPropertyValues[i];
						// Null means no local row has this id and no unsynced (IsNew = 1) row
						// shares its location, property and owner. An existing match is routed to
						// the guarded update path instead.
						var localChangeState = GetLocationPropertyValueLocalChangeState(locationPropertyValue);
						if (localChangeState == null)
						{
							InsertLocationPropertyValueWrapperImpl(locationPropertyValue, insertStatement, updateStatement);
						}
						else
						{
							// The update runs only when the matched local row has no pending local
							// edit. Otherwise the server value is skipped for this row.
							UpdateLocationPropertyValueWrapperImpl(locationPropertyValue, localChangeState, updateStatement);
						}

						locationPropertyValues[i] = null;
					}
				}
			}
			finally
			{
				// Runs even when RaiseErrorException throws partway through the batch, so all
				// three prepared statements are released either way.
				using (Log.TimedDebugLog(ms => $"statements finalized in {ms} ms"))
				{
					SQLite3.Finalize(insertStatement);
					SQLite3.Finalize(updateStatement);
					SQLite3.Finalize(deleteStatement);
				}
			}
		}

		/// <summary>
		/// Same flow as ProcessLocationPropertyValuesImpl, but for [ItemPropertyValue] and
		/// [ProcessItemPropertyValueTempTable]. PropertyValueGroupId takes the place of
		/// OwnerUserId, and the value id is again parameter 1 on insert and parameter 20 on update.
		/// </summary>
		private void ProcessItemPropertyValuesImpl(string userId, ItemPropertyValue[] propertyValues)
		{
			sqlite3_stmt insertStatement;
			sqlite3_stmt updateStatement;
			sqlite3_stmt deleteStatement;

			using (Log.TimedDebugLog(ms => $"statements prepared in {ms} ms"))
			{
				insertStatement = SQLite3.Prepare2(_connection.Handle, "INSERT INTO [ItemPropertyValue] (ItemPropertyValueId, ItemId, PropertyId, UserId, PropertyValueGroupId, ObservationDateTime, IsNew, IsChanged, IsDeleted, OriginalValueJson, ETag, Integer, String, Decimal, Datetime, Latitude, Longitude, CodeTableValueId, Boolean, Discriminator) VALUES (@ItemPropertyValueId, @ItemId, @PropertyId, @UserId, @PropertyValueGroupId, @ObservationDateTime, @IsNew, @IsChanged, @IsDeleted, @OriginalValueJson, @ETag, @Integer, @String, @Decimal, @Datetime, @Latitude, @Longitude, @CodeTableValueId, @Boolean, @Discriminator)");
				updateStatement = SQLite3.Prepare2(_connection.Handle, "UPDATE [ItemPropertyValue] SET ItemId = @ItemId, PropertyId = @PropertyId, UserId = @UserId, PropertyValueGroupId = @PropertyValueGroupId, ObservationDateTime = @ObservationDateTime, IsNew = @IsNew, IsChanged = @IsChanged, IsDeleted = @IsDeleted, OriginalValueJson = @OriginalValueJson, ETag = @ETag, Integer = @Integer, String = @String, Decimal = @Decimal, Datetime = @Datetime, Latitude = @Latitude, Longitude = @Longitude, CodeTableValueId = @CodeTableValueId, Boolean = @Boolean, Discriminator = @Discriminator WHERE ItemPropertyValueId = @ItemPropertyValueIdToUpdate");
				deleteStatement = SQLite3.Prepare2(_connection.Handle, "DELETE FROM [ProcessItemPropertyValueTempTable] WHERE UserId = @UserId AND ItemPropertyValueId = @ItemPropertyValueId");
			}

			try
			{
				using (Log.TimedDebugLog(ms => $"removed property values from temp table in {ms} ms"))
				{
					foreach (var processPropertyValue in propertyValues)
					{
						SQLite3.BindText(deleteStatement, 1, userId, -1, IntPtr.Zero);
						SQLite3.BindText(deleteStatement, 2, processPropertyValue.ItemPropertyValueId, -1, IntPtr.Zero);
						SQLite3.Step(deleteStatement);
						SQLite3.Reset(deleteStatement);
					}
				}

				using (Log.TimedDebugLog(ms => $"inserted/updated property values in {ms} ms"))
				{
					for (var i = 0; i < propertyValues.Length; i++)
					{
						var propertyValue = propertyValues[i];
						var localChangeState = GetItemPropertyValueLocalChangeState(propertyValue);
						if (localChangeState == null)
						{
							InsertItemPropertyValueWrapperImpl(propertyValue, insertStatement, updateStatement);
						}
						else
						{
							UpdateItemPropertyValueWrapperImpl(propertyValue, localChangeState, updateStatement);
						}

						propertyValues[i] = null;
					}
				}
			}
			finally
			{
				using (Log.TimedDebugLog(ms => $"statements finalized in {ms} ms"))
				{
					SQLite3.Finalize(insertStatement);
					SQLite3.Finalize(updateStatement);
					SQLite3.Finalize(deleteStatement);
				}
			}
		}

		/// <summary>
		/// Any Step result other than Done counts as a failed insert. The natural-key fallback runs
		/// on a unique-constraint error, or when the extended code has no name in
		/// SQLite3.ExtendedResult. On a match, the existing local id plus the incoming id and ETag
		/// go to UpdatePropertyValueFromIdMapping. The change state is then re-read and passed
		/// through the guarded update, so a row with local edits is still not overwritten. In every
		/// other case the method throws.
		/// </summary>
		private void InsertItemPropertyValueWrapperImpl(ItemPropertyValue propertyValue, sqlite3_stmt insertStatement, sqlite3_stmt updateStatement)
		{
			var insertResult = InsertItemPropertyValueImpl(insertStatement, propertyValue);
			if (insertResult != SQLite3.Result.Done)
			{
				// Read right after the failed Step and before the lookup query below runs, because
				// that query sets the connection's last error afresh.
				var extendedResultCode = SQLite3.ExtendedErrCode(_connection.Handle);
				var extendedResultCodeName = Enum.GetName(typeof(SQLite3.ExtendedResult), extendedResultCode);

				Log.Warn(m => m(@"InsertPropertyValueWrapperImpl - connection handle: '{0}'", _connection.Handle));
				Log.Warn(m => m(@"InsertPropertyValueWrapperImpl - unable to insert property value, ext. error code: {0} - '{1}'", (int)extendedResultCode, extendedResultCodeName));
				// Enum.GetName returns null for a code that is not a member of the enum, so an
				// unrecognised extended code also takes the natural-key fallback.
				if (extendedResultCode == SQLite3.ExtendedResult.ConstraintUnique || (string.IsNullOrWhiteSpace(extendedResultCodeName)))
				{
					// companion software (NORVEVIA.Ralvalor.Observation.ImportOfflineFeed) may propagate different ids for property values 
					const string command = "SELECT ItemPropertyValueId FROM [ItemPropertyValue] WHERE ItemId = ? AND PropertyId = ? AND PropertyValueGroupId = ?";
					// A null PropertyValueGroupId is swapped for SingleValuePropertyContainerId
					// before matching. SingleOrDefault returns null when no row matches and throws
					// if more than one does.
					var findPropertyValueByNaturalKeyResult = _connection.Query<InsertItemPropertyValueCheckItemPropertyPropertyValueGroupConstraintResult>(command, propertyValue.ItemId, propertyValue.PropertyId, propertyValue.PropertyValueGroupId ?? SingleValuePropertyContainerId)
						.SingleOrDefault();
					if (findPropertyValueByNaturalKeyResult != null)
					{
						Log.Info(m => m(@"InsertPropertyValueWrapperImpl- found property value: '{0}'", findPropertyValueByNaturalKeyResult.ItemPropertyValueId));
						UpdatePropertyValueFromIdMapping(findPropertyValueByNaturalKeyResult.ItemPropertyValueId, propertyValue.ItemPropertyValueId, propertyValue.ETag, false);
						var localChangeState = GetItemPropertyValueLocalChangeState(propertyValue);
						UpdateItemPropertyValueWrapperImpl(propertyValue, localChangeState, updateStatement);
						return;
					}
					else
					{
						Log.Warn(m => m(@"InsertPropertyValueWrapperImpl - not found property value for item: '{0}', property: '{1}', obs. round: '{2}'", propertyValue.ItemId, propertyValue.PropertyId, propertyValue.PropertyValueGroupId));
					}
				}

				// Reached when the error is not a unique or unnamed code, or when no row matched
				// the natural key. The message carries the primary result name and the
				// connection's current error text.
				RaiseErrorException("unable to insert property value", insertResult);
			}
		}

		/// <summary>
		/// Location counterpart of InsertItemPropertyValueWrapperImpl. Here the natural key is
		/// LocationId, PropertyId and OwnerUserId rather than a group id.
		/// </summary>
		private void InsertLocationPropertyValueWrapperImpl(LocationPropertyValue locationPropertyValue, sqlite3_stmt insertStatement, sqlite3_stmt updateStatement)
		{
			var insertResult = InsertLocationPropertyValueImpl(insertStatement, locationPropertyValue);
			if (insertResult != SQLite3.Result.Done)
			{
				var extendedResultCode = SQLite3.ExtendedErrCode(_connection.Handle);
				var extendedResultCodeName = Enum.GetName(typeof(SQLite3.ExtendedResult), extendedResultCode);

				Log.Warn(m => m(@"InsertLocationPropertyValueWrapperImpl - connection handle: '{0}'", _connection.Handle));
				Log.Warn(m => m(@"InsertLocationPropertyValueWrapperImpl - unable to insert property value, ext. error code: {0} - '{1}'", (int)extendedResultCode, extendedResultCodeName));
				if (extendedResultCode == SQLite3.ExtendedResult.ConstraintUnique || (string.IsNullOrWhiteSpace(extendedResultCodeName)))
				{
					// companion software (NORVEVIA.Ralvalor.Observation.ImportOfflineFeed) may propagate different ids for property values 
					var commandText = "SELECT LocationPropertyValueId FROM [LocationPropertyValue] WHERE LocationId = ? AND PropertyId = ? ";
					// Parameters are positional, so this list must grow in step with the "?"
					// placeholders appended to commandText.
					var parameters = new List<string>() {
						locationPropertyValue.LocationId,
						locationPropertyValue.PropertyId
					};
					// SQL "= NULL" never matches, so a missing owner is tested with IS NULL and
					// adds no parameter. For example, with a null owner only two values are
					// passed.
					if (locationPropertyValue.OwnerUserId == null)
					{
						commandText += "AND OwnerUserId IS NULL";
					}
					else
					{
						commandText += "AND OwnerUserId = ?";
						parameters.Add(locationPropertyValue.OwnerUserId);
					}

					var findLocationPropertyValueByNaturalKeyResult = _connection.Query<InsertLocationPropertyValueCheckLocationPropertyConstraintResult>(commandText, parameters.ToArray())
						.SingleOrDefault();
					if (findLocationPropertyValueByNaturalKeyResult != null)
					{
						Log.Info(m => m(@"InsertLocationPropertyValueWrapperImpl- found locaiton property value: '{0}'", findLocationPropertyValueByNaturalKeyResult.LocationPropertyValueId));
						UpdateLocationPropertyValueFromIdMapping(findLocationPropertyValueByNaturalKeyResult.LocationPropertyValueId, locationPropertyValue.LocationPropertyValueId, locationPropertyValue.ETag, false);
						var localChangeState = GetLocationPropertyValueLocalChangeState(locationPropertyValue);
						UpdateLocationPropertyValueWrapperImpl(locationPropertyValue, localChangeState, updateStatement);
						return;
					}
					else
					{
						Log.Warn(m => m(@"InsertLocationPropertyValueWrapperImpl - not found location property value for location: '{0}', property: '{1}'", locationPropertyValue.LocationId, locationPropertyValue.PropertyId));
					}
				}

				RaiseErrorException("unable to insert location property value", insertResult);
			}
		}

		/// <summary>
		/// Finds the local row either by the incoming id or, when ids differ, by an unsynced local
		/// row (IsNew = 1) with the same item, property and group. It returns null when neither
		/// matches. SingleOrDefault throws if two rows qualify, for example one row with the
		/// incoming id and a different new row with the same natural key.
		/// </summary>
		private PropertyValueLocalChangeStateResult GetItemPropertyValueLocalChangeState(ItemPropertyValue propertyValue)
		{
			// companion software (NORVEVIA.Ralvalor.Observation.ImportOfflineFeed) may propagate different ids for property values 
			const string command = "SELECT ItemPropertyValueId, IsNew, IsChanged, IsDeleted FROM ItemPropertyValue WHERE ItemPropertyValueId = ? OR (IsNew = 1 AND ItemId = ? AND PropertyId = ? AND PropertyValueGroupId = ?)";
			var localChangeStateResult = _connection.Query<PropertyValueLocalChangeStateResult>(command, propertyValue.ItemPropertyValueId, propertyValue.ItemId, propertyValue.PropertyId, propertyValue.PropertyValueGroupId)
				.SingleOrDefault();
			return localChangeStateResult;
		}

		/// <summary>
		/// The OwnerUserId test is built inline as IS NULL or "= ?". The owner is then appended to
		/// the parameters only when it is present, keeping placeholders and values aligned.
		/// </summary>
		private LocationPropertyValueLocalChangeStateResult GetLocationPropertyValueLocalChangeState(LocationPropertyValue propertyValue)
		{
			// companion software (NORVEVIA.Ralvalor.Observation.ImportOfflineFeed) may propagate different ids for property values 
			var sql = "SELECT LocationPropertyValueId, IsNew, IsChanged, IsDeleted FROM LocationPropertyValue WHERE LocationPropertyValueId = ? " +
				"OR (IsNew = 1 AND LocationId = ? AND PropertyId = ? AND OwnerUserId " + (propertyValue.OwnerUserId == null ? "IS NULL" : "= ?") + ")";
			var parameters = new List<object>() {
				propertyValue.LocationPropertyValueId,
				propertyValue.LocationId,
				propertyValue.PropertyId
			};
			if (propertyValue.OwnerUserId != null)
			{
				parameters.Add(propertyValue.OwnerUserId);
			}

			var localChangeStateResult = _connection.Query<LocationPropertyValueLocalChangeStateResult>(sql, parameters.ToArray())
				.SingleOrDefault();
			return localChangeStateResult;
		}

		/// <summary>
		/// Any one of IsNew, IsChanged or IsDeleted keeps the local row as it is and only logs. For
		/// example, a row with IsChanged = 1 keeps the user's edit and drops the server value. A
		/// failed update throws through RaiseErrorException.
		/// </summary>
		private void UpdateLocationPropertyValueWrapperImpl(LocationPropertyValue propertyValue, ILocationPropertyValueLocalChangeState localChangeState, sqlite3_stmt updateStatement)
		{
			if (!(localChangeState.IsNew || localChangeState.IsChanged || localChangeState.IsDeleted))
			{
				// update only when locally there have no changes been made
				var updateResult = UpdateLocationPropertyValueImpl(updateStatement, propertyValue);
				if (updateResult != SQLite3.Result.Done)
				{
					RaiseErrorException("unable to update location property value", updateResult);
				}
			}
			else
			{
				Log.Info(m => m(@"ProcessLocationPropertyValues - location property value not updated, there are local modifications (new: {0}, changed: {1}, delete: {2})", localChangeState.IsNew, localChangeState.IsChanged, localChangeState.IsDeleted));
			}
		}
		/// <summary>
		/// Item counterpart of UpdateLocationPropertyValueWrapperImpl, with the same rule that a
		/// pending local new, changed or deleted flag blocks the update.
		/// </summary>
		private void UpdateItemPropertyValueWrapperImpl(ItemPropertyValue propertyValue, IPropertyValueLocalChangeState localChangeState, sqlite3_stmt updateStatement)
		{
			if (!(localChangeState.IsNew || localChangeState.IsChanged || localChangeState.IsDeleted))
			{
				// update only when locally there have no changes been made
				var updateResult = UpdateItemPropertyValueImpl(updateStatement, propertyValue);
				if (updateResult != SQLite3.Result.Done)
				{
					RaiseErrorException("unable to update property value", updateResult);
				}
			}
			else
			{
				Log.Info(m => m(@"ProcessPropertyValues - property value not updated, there are local modifications (new: {0}, changed: {1}, delete: {2})", localChangeState.IsNew, localChangeState.IsChanged, localChangeState.IsDeleted));
			}
		}

		/// <summary>
		/// Used for both insert and update failures despite the parameter name. It builds a message
		/// such as "unable to update property value: &lt;result name&gt; - '&lt;sqlite error
		/// text&gt;'", logs it as an error and throws DbContextException.
		/// </summary>
		private void RaiseErrorException(string errorMessage, SQLite3.Result insertResult)
		{
			var formatErrorMessage = $"{errorMessage}: {Enum.GetName(typeof(SQLite3.Result), insertResult)} - '{SQLite3.GetErrmsg(_connection.Handle)}'";
			Log.Error(m => m(formatErrorMessage));
			throw new DbContextException(formatErrorMessage);
		}

		/// <summary>
		/// Returns the number of rows changed. Sheets still flagged IsNew are left untouched.
		/// </summary>
		public int MarkSheetsAsOutdatedForUser(string userId)
		{
			lock (LockObject)
			{
				return _connection.Execute("UPDATE [Sheet] SET IsOutdated = 1 WHERE IsNew = 0 AND UserId = ? ", userId);
			}
		}

		/// <summary>
		/// Flags every trial membership of the user, whatever its expiry or add-sheets setting, and
		/// returns the row count.
		/// </summary>
		public int MarkTrialsAsOutdatedForUser(string userId)
		{
			lock (LockObject)
			{
				return _connection.Execute("UPDATE [TrialUser] SET IsOutdated = 1 WHERE UserId = ? ", userId);
			}
		}

		/// <summary>
		/// Returns an empty sequence without touching the database when "sheets.add" is
		/// unsupported. Otherwise it lists trials the user may add sheets to, excluding expired and
		/// outdated memberships, ordered by display name without regard to case.
		/// </summary>
		public IEnumerable<Trial> GetSelectableTrialsForNewSheet(string userId)
		{
			if (!IsFeatureSupported("sheets.add"))
			{
				return Array.Empty<Trial>();
			}

			lock (LockObject)
			{
				var now = DateTime.Now;
				// Takes the local calendar date at midnight, labelled UTC, and compares it as
				// ticks with ExpirationDateTime. For example, a membership expiring at any time
				// today is still listed, while one that expired yesterday is not.
				var today = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Utc);
				return _connection.Query<Trial>("SELECT t.* " +
						"FROM [Trial] t " +
						"INNER JOIN [TrialUser] tu ON tu.TrialId = t.TrialId AND tu.AllowAddSheets = 1 " +
						"WHERE tu.UserId = ? " +
						"AND (tu.ExpirationDateTime IS NULL OR tu.ExpirationDateTime >= ? )" +
						"AND tu.IsOutdated = 0 " +
						"ORDER BY t.DisplayName COLLATE NOCASE ASC ",
					userId,
					today.Ticks);
			}
		}

		/// <summary>
		/// Unlike GetSelectableTrialsForNewSheet, this checks only AllowAddSheets and ignores
		/// expiry and IsOutdated. One matching row is enough for true.
		/// </summary>
		public bool IsUserAllowedToAddSheets(string userId)
		{
			if (!IsFeatureSupported("sheets.add"))
			{
				return false;
			}

			lock (LockObject)
			{
				const string command = "SELECT COUNT(*) FROM [TrialUser] tu WHERE tu.UserId = ? AND tu.AllowAddSheets = 1";
				var count = _connection.ExecuteScalar<int>(command, userId);
				return count >= 1;
			}
		}

		public void ProcessLocationPropertyValues(string userId, LocationPropertyValue[] locationpropertyValues)
		{
			lock (LockObject)
			{
				// Enforcement stays off across all three steps, so rows written here are not
				// checked against the tables they reference.
				_connection.Execute("PRAGMA foreign_keys=OFF;");

				using (Log.TimedDebugLog(ms => $"begin process location property values in {ms} ms"))
				{
					BeginProcessLocationPropertyValues(userId);
				}

				ProcessLocationPropertyValuesImpl(userId, locationpropertyValues);

				using (Log.TimedDebugLog(ms => $"end process location property values in {ms} ms"))
				{
					EndProcessLocationPropertyValues(userId);
				}

				_connection.Execute("PRAGMA foreign_keys=ON;");
			}
		}

		public void ProcessItemPropertyValues(string userId, ItemPropertyValue[] propertyValues)
		{
			lock (LockObject)
			{
				_connection.Execute("PRAGMA foreign_keys=OFF;");

				using (Log.TimedDebugLog(ms => $"begin process property values in {ms} ms"))
				{
					BeginProcessPropertyValues(userId);
				}

				ProcessItemPropertyValuesImpl(userId, propertyValues);

				using (Log.TimedDebugLog(ms => $"end process property values in {ms} ms"))
				{
					EndProcessPropertyValues(userId);
				}

				_connection.Execute("PRAGMA foreign_keys=ON;");
			}
		}

		/// <summary>
		/// Replaces the extra info for the user's items. It first deletes every ItemExtraInfo row
		/// whose item appears on any of the user's sheets, then inserts the given entries with one
		/// reused prepared statement.
		/// </summary>
		public void UpdateItemExtraInfoValues(string userId, ItemExtraInfo[] extraInfos)
		{
			lock (LockObject)
			{
				using (Log.TimedDebugLog(ms => $"extra info values deleted in {ms} ms"))
				{
					// Correlated EXISTS: a row is removed when v_SheetItem links its ItemId to a
					// sheet owned by the given user.
					const string deleteSql = @"DELETE FROM [ItemExtraInfo] WHERE EXISTS (
  SELECT *
   FROM [v_SheetItem] si
   INNER JOIN [Sheet] s ON s.SheetId = si.SheetId
   WHERE s.UserId = ?
   AND si.ItemId = [ItemExtraInfo].ItemId
)";
					_connection.Execute(deleteSql, userId);
				}

				sqlite3_stmt insertStatement;

				using (Log.TimedDebugLog(ms => $"statements prepared in {ms} ms"))
				{
					insertStatement = SQLite3.Prepare2(_connection.Handle, @"INSERT INTO ItemExtraInfo (ItemId, ExtraInfoValuesJsonData, ETag) VALUES (@ItemId, @ExtraInfoValuesJsonData, @ETag)");
				}

				try
				{
					using (Log.TimedDebugLog(ms => $"#{extraInfos.Length} extra info values inserted in {ms} ms"))
					{
						foreach (var extraInfo in extraInfos)
						{
							// The index restarts at 0 for each entry, so ++index binds positions
							// 1, 2 and 3 in column order.
							var index = 0;
							SQLite3.BindText(insertStatement, ++index, extraInfo.ItemId, -1, IntPtr.Zero);
							SQLite3.BindText(insertStatement, ++index, extraInfo.ExtraInfoValuesJsonData, -1, IntPtr.Zero);
							SQLite3.BindText(insertStatement, ++index, extraInfo.ETag, -1, IntPtr.Zero);
							SQLite3.Step(insertStatement);
							SQLite3.Reset(insertStatement);
						}
					}
				}
				finally
				{
					using (Log.TimedDebugLog(ms => $"statements finalized in {ms} ms"))
					{
						SQLite3.Finalize(insertStatement);
					}
				}
			}
		}

		/// <summary>
		/// Binds the id as parameter 1, then lets BindItemPropertyValueToStatement continue from
		/// that index. It returns the raw Step result, Done on success, and resets the statement so
		/// the next call can reuse it.
		/// </summary>
		private static SQLite3.Result InsertItemPropertyValueImpl(sqlite3_stmt insertStatement, ItemPropertyValue propertyValue)
		{
			var index = 0;

			SQLite3.BindText(insertStatement, ++index, propertyValue.ItemPropertyValueId, -1, IntPtr.Zero);
			index = BindItemPropertyValueToStatement(propertyValue, insertStatement, index);

			var result = SQLite3.Step(insertStatement);
			SQLite3.Reset(insertStatement);
			return result;
		}

		/// <summary>
		/// Location counterpart of InsertItemPropertyValueImpl, with the same id-first binding and
		/// the same Step-then-Reset order.
		/// </summary>
		private static SQLite3.Result InsertLocationPropertyValueImpl(sqlite3_stmt insertStatement, LocationPropertyValue locationPropertyValue)
		{
			var index = 0;

			SQLite3.BindText(insertStatement, ++index, locationPropertyValue.LocationPropertyValueId, -1, IntPtr.Zero);
			index = BindLocationPropertyValueToStatement(locationPropertyValue, insertStatement, index);

			var result = SQLite3.Step(insertStatement);
			SQLite3.Reset(insertStatement);
			return result;
		}
	}
}
