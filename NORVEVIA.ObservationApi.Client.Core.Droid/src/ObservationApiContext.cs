/*
 * Serves as the per-context hub for the observation client: it holds the file system, settings,
 * paths and schemes supplied at construction and builds the services, loaders, validators,
 * translator and presenters that the rest of the client asks it for. The database factory and
 * synchronization service are built once, on first use, through lazy wrappers that call the
 * virtual Create methods, so a subclass can swap implementations. Loaders are created explicitly
 * by callers and read through properties that throw until then. Restore, upgrade and backup
 * operations all go through CreateDatabaseBackupZip first and refuse to continue when an existing
 * app database could not be included in that zip.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Bluetooth;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Helpers;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.LocationOwners;
using NORVEVIA.ObservationApi.Client.Core.Locations;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Oidc;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.Validators;

namespace NORVEVIA.ObservationApi.Client.Core
{
	public class ObservationApiContext
	{
		/// <summary>
		/// Path of the app's SQLite database file; backup, restore and upgrade work against this
		/// file directly.
		/// </summary>
		private readonly string _databasePath;
		private readonly string _appLinkScheme;
		private readonly string _oidcCallbackScheme;
		/// <summary>
		/// Used as the zip password whenever CreateEventLogFileZip or CreateDatabaseBackupZip is
		/// called without a non-empty password.
		/// </summary>
		private const string DefaultBackupPassword = "<BACKUP_PASSWORD>";

		/// <summary>
		/// Built by CreateDbContextFactory on first access; ExecutionAndPublication means
		/// concurrent first readers still get one shared instance.
		/// </summary>
		private readonly Lazy<IDbContextFactory> _dbContextFactory;
		private readonly Lazy<ISynchronizationService> _synchronizationService;
		private readonly Type _bluetoothDeviceConnectorType;
		/// <summary>
		/// Built once from the built-in entries plus any overrides from
		/// RegisterCustomValidatorStrategies.
		/// </summary>
		private readonly Lazy<Dictionary<string, IValidatorStrategy>> _lazyValidatorStrategyMap;
		/// <summary>
		/// Shared concurrent map exposed through SheetIsChangedMap; this class only creates it, and
		/// its contents are managed by its users.
		/// </summary>
		private readonly ConcurrentDictionary<string, bool> _sheetIsChangedMap = new ConcurrentDictionary<string, bool>();

		private ObservationSheetItemsLoader _sheetItemLoader;
		private LocationOwnersLoader _locationOwnersLoader;
		private LocationsLoader _locationsLoader;

		private Translator _translator;
		private string _translationKey;

		public IDbContextFactory DbContextFactory => _dbContextFactory.Value;
		public ISynchronizationService SynchronizationService => _synchronizationService.Value;
		public IGetViewType GetViewType { get; }
		public string ContextId { get; }
		public IFileSystem FileSystem { get; }
		public IObservationApiSettings Settings { get; }
		public IAnalyticsHelper AnalyticsHelper { get; }
		public string DatabasePath => _databasePath;		
		public string AppLinkScheme => _appLinkScheme;
		public string OidcCallbackScheme => _oidcCallbackScheme;
		public string LogDatabasePath { get; }
		
		/// <summary>
		/// Each loader property throws until the matching create method has run, and throws again
		/// after the matching cleanup sets the field back to null.
		/// </summary>
		public ObservationSheetItemsLoader SheetItemLoader => _sheetItemLoader ?? throw new ApplicationException("SheetItemLoader not created. Call CreateSheetItemLoader first");
		public LocationOwnersLoader LocationOwnersLoader => _locationOwnersLoader ?? throw new ApplicationException("LocationOwnersLoader. Call CreateLocationOwnersLoaderIfNotExits first");
		public LocationsLoader LocationsLoader => _locationsLoader ?? throw new ApplicationException("LocationsLoader. Call CreateLocationsLoaderIfNotExits first");
		public Translator Translator {
			get {
				// Rebuilt only when the translation key or the application name no longer matches
				// the cached translator; see GetTranslator.
				return GetTranslator(_translationKey);
			}
		} 

		public ConcurrentDictionary<string, bool> SheetIsChangedMap => _sheetIsChangedMap;
		
		protected virtual string RestoreDatabaseFileName => "restore.sqlite";
		protected virtual string BackupDirectoryName => "backups";

		/// <summary>
		/// Setting the key drops the cached translator so the next Translator read builds one for
		/// the new key.
		/// </summary>
		public string TranslationKey {
			get {
				return _translationKey;
			} set {
				_translationKey = value;
				_translator = null;
			}
		}

		/// <summary>
		/// fileSystem, getViewType, settings and analyticsHelper must be non-null; the remaining
		/// arguments are stored as given, and a null bluetoothDeviceConnectorType only fails later
		/// in CreateBluetoothDeviceConnector.
		/// </summary>
		public ObservationApiContext(IFileSystem fileSystem, string contextId, string databasePath, string logDatabasePath, IObservationApiSettings settings, IAnalyticsHelper analyticsHelper, IGetViewType getViewType, Type bluetoothDeviceConnectorType, string appLinkScheme, string oidcCallbackScheme)
		{
			FileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			ContextId = contextId;
			GetViewType = getViewType ?? throw new ArgumentNullException(nameof(getViewType));
			_databasePath = databasePath;
			LogDatabasePath = logDatabasePath;
			Settings = settings ?? throw new ArgumentNullException(nameof(settings));
			AnalyticsHelper = analyticsHelper ?? throw new ArgumentNullException(nameof(analyticsHelper));

			_bluetoothDeviceConnectorType = bluetoothDeviceConnectorType;
			// Nothing is built here; the factory and synchronization service are only created on
			// first access to their properties.
			_dbContextFactory = new Lazy<IDbContextFactory>(CreateDbContextFactory, LazyThreadSafetyMode.ExecutionAndPublication);
			_synchronizationService = new Lazy<ISynchronizationService>(CreateSynchronizationService, LazyThreadSafetyMode.ExecutionAndPublication);
			_lazyValidatorStrategyMap = new Lazy<Dictionary<string, IValidatorStrategy>>(CreateValidatorStrategyMap);

			_appLinkScheme = appLinkScheme;
			_oidcCallbackScheme = oidcCallbackScheme;
		}

		/// <summary>
		/// Keeps an existing loader as is; CleanupSheetItemLoader must run first to get a fresh
		/// one.
		/// </summary>
		internal void CreateSheetItemLoaderIfNotExists()
		{
			if (_sheetItemLoader == null)
			{
				_sheetItemLoader = new ObservationSheetItemsLoader(ContextId);
			}
		}

		internal void CleanupSheetItemLoader()
		{
			_sheetItemLoader = null;
		}

		/// <summary>
		/// Reuses the loader only if it belongs to the same trial; for a different trial id it is
		/// discarded and replaced, so data from one trial is never served for another.
		/// </summary>
		public void CreateLocationOwnersLoaderIfNotExits(string trialId)
		{
			if (_locationOwnersLoader == null)
			{
				CreateLocationOwnersLoader(trialId);
			}
			else if (_locationOwnersLoader.TrialId != trialId)
			{
				CleanupLocationOwnersLoader();
				CreateLocationOwnersLoader(trialId);
			}
		}

		/// <summary>
		/// Same rule as for location owners: a loader for another trial id is replaced, one for the
		/// same trial is kept.
		/// </summary>
		public void CreateLocationsLoaderIfNotExits(string trialId)
		{
			if (_locationsLoader == null)
			{
				CreateLocationsLoader(trialId);
			}
			else if (_locationsLoader.TrialId != trialId)
			{
				CleanupLocationsLoader();
				CreateLocationsLoader(trialId);
			}
		}

		private void CreateLocationsLoader(string trialId)
		{
			_locationsLoader = new LocationsLoader(ContextId, trialId);
		}

		private void CreateLocationOwnersLoader(string trialId)
		{
			_locationOwnersLoader = new LocationOwnersLoader(ContextId, trialId);
		}

		public void CleanupLocationOwnersLoader()
		{
			_locationOwnersLoader = null;
		}

		public void CleanupLocationsLoader()
		{
			_locationsLoader = null;
		}

		/// <summary>
		/// Keys are property type ids. boolean, datetime and codetablevalue map to
		/// NullValidatorStrategy, while integer, string, gps and decimal get dedicated strategies.
		/// </summary>
		private Dictionary<string, IValidatorStrategy> CreateValidatorStrategyMap()
		{
			var strategyMap = new Dictionary<string, IValidatorStrategy>
			{
				{"integer", new IntegerValidatorStrategy()},
				{"string", new StringValidatorStrategy()},
				{"boolean", new NullValidatorStrategy()},
				{"datetime", new NullValidatorStrategy()},
				{"gps", new GpsValidatorStrategy() },
				{"decimal", new DecimalValidatorStrategy() },
				{"codetablevalue", new NullValidatorStrategy() }
			};

			// The override receives an empty dictionary, so it can add new keys or replace
			// built-in ones through the copy below, but removing a key from it leaves the built-in
			// entry in place.
			var customStrategies = new Dictionary<string, IValidatorStrategy>();
			RegisterCustomValidatorStrategies(customStrategies);
			foreach (var kvp in customStrategies)
			{
				// Indexer assignment lets a custom entry overwrite a built-in key such as
				// "integer" instead of throwing on a duplicate.
				strategyMap[kvp.Key] = kvp.Value;
			}

			return strategyMap;
		}

		/// <summary>
		/// Lookup uses the dictionary's default comparer, so ids are case-sensitive; an unknown id
		/// throws InvalidOperationException instead of returning null.
		/// </summary>
		public virtual IValidatorStrategy GetValidatorStrategy(string propertyTypeId)
		{
			if (!_lazyValidatorStrategyMap.Value.TryGetValue(propertyTypeId, out var validatorStrategy))
				throw new InvalidOperationException($"invalid propertytype id: '{propertyTypeId}'");

			return validatorStrategy;
		}

		/// <summary>
		/// Picks the app name and fallback name, then returns the cached translator if it still
		/// matches both, else builds a new one. Example: with a key "TrialA" this yields
		/// Translator("TrialA", Settings.ApplicationName); with no key it yields
		/// Translator(Settings.ApplicationName, "default").
		/// </summary>
		private Translator GetTranslator(string appName = null)
		{
			var defaultAppName = Settings.ApplicationName;
			// If trial is not selected, use default language.
			if (string.IsNullOrEmpty(appName))
			{
				appName = Settings.ApplicationName;
				defaultAppName = "default";
			}

			if (_translator != null)
			{
				// Comparing both names catches a changed key as well as a changed
				// Settings.ApplicationName.
				if (_translator.AppName != appName || _translator.DefaultAppName != defaultAppName)
				{
					_translator = null;
				}
			}

			return _translator ?? (_translator = new Translator(appName, defaultAppName));
		}

		public virtual SheetDisplayHelper CreateSheetDisplayHelper()
		{
			return new SheetDisplayHelper();
		}

		/// <summary>
		/// Called by the lazy field; calling it directly returns a new factory each time, while
		/// DbContextFactory always returns the cached one.
		/// </summary>
		public virtual IDbContextFactory CreateDbContextFactory()
		{
			return new DbContextFactory(FileSystem, _databasePath);
		}
   
		public virtual ISynchronizationService CreateSynchronizationService()
		{
			// Reads the DbContextFactory property, so the first access to SynchronizationService
			// also forces the database factory to be built.
			return new SynchronizationService(Settings, DbContextFactory, FileSystem);
		}
		
		/// <summary>
		/// Every presenter factory below passes only ContextId, and each call returns a new
		/// presenter; subclasses override individual methods to supply their own presenter types.
		/// </summary>
		public virtual IBootstrapperPresenter CreateBootstrapperPresenter()
		{
			return new BootstrapperPresenter(ContextId);
		}
		
		public virtual IAppLinkPresenter CreateAppLinkPresenter()
		{
			return new AppLinkPresenter(ContextId);
		}

		public virtual IBluetoothDeviceTestPresenter CreateBluetoothDeviceTestPresenter()
		{
			return new BluetoothDeviceTestPresenter(ContextId);
		}
		
		public virtual ILoginPresenter CreateLoginPresenter()
		{
			return new LoginPresenter(ContextId);
		}

		public virtual IObservationPresenter CreateObservationPresenter()
		{
			return new ObservationPresenter(ContextId);
		}

		public virtual ItemInfoFooterPresenter CreateItemInfoFooterPresenter()
		{
			return new ItemInfoFooterPresenter(ContextId);
		}

		public virtual IObservationOverviewPresenter CreateObservationOverviewPresenter()
		{
			return new ObservationOverviewPresenter(ContextId);
		}

		public virtual ISheetOverviewPresenter CreateSheetOverviewPresenter()
		{
			return new SheetOverviewPresenter(ContextId);
		}

		public virtual IContextInformationPresenter CreateContextInformationPresenter()
		{
			return new ContextInformationPresenter(ContextId);
		}

		public virtual ITipsPresenter CreateTipsPresenter()
		{
			return new TipsPresenter(ContextId);
		}

		public virtual ISettingsPresenter CreateSettingsPresenter()
		{
			return new SettingsPresenter(ContextId);
		}

		public virtual IViewLogPresenter CreateViewLogPresenter()
		{
			return new ViewLogPresenter(ContextId);
		}
		public virtual IRefinePresenter CreateRefinePresenter()
		{
			return new RefinePresenter(ContextId);
		}

		public virtual IAddSheetWizardPresenter CreateAddSheetWizardPresenter()
		{
			return new AddSheetWizardPresenter(ContextId);
		}

		public virtual ITrialsPresenter CreateTrialsPresenter()
		{
			return new TrialsPresenter(ContextId);
		}

		public virtual IDeepSearchPresenter CreateDeepSearchPresenter()
		{
			return new DeepSearchPresenter(ContextId);
		}

		public virtual IEditLocationPresenter CreateEditLocationPresenter()
		{
			return new EditLocationPresenter(ContextId);
		}

		public virtual IAddItemPresenter CreateAddItemPresenter()
		{
			return new AddItemPresenter(ContextId);
		}

		public virtual IItemInfoPresenter CreateItemInfoPresenter()
		{
			return new ItemInfoPresenter(ContextId);
		}

		public virtual ILocationOwnersPresenter CreateLocationOwnersPresenter()
		{
			return new LocationOwnersPresenter(ContextId);
		}

		public virtual IAddLocationPresenter CreateAddLocationPresenter()
		{
			return new AddLocationPresenter(ContextId);
		}

		public virtual IAddLocationOwnerPresenter CreateAddLocationOwnerPresenter()
		{
			return new AddLocationOwnerPresenter(ContextId);
		}

		public virtual ISelectFilteredItemsPresenter CreateSelectFilteredItemsPresenter()
		{
			return new SelectFilteredItemsPresenter(ContextId);
		}

		public virtual ILocationsPresenter CreateLocationsPresenter()
		{
			return new LocationsPresenter(ContextId);
		}

		public virtual ISheetDetailsPresenter CreateSheetDetailsPresenter()
		{
			return new SheetDetailsPresenter(ContextId);
		}

		public virtual ISelectPropertiesPresenter CreateSelectPropertiesPresenter()
		{
			return new SelectPropertiesPresenter(ContextId);
		}

		public virtual IEmailBackupPresenter CreateEmailBackupPresenter()
		{
			return new EmailBackupPresenter(ContextId);
		}

		public virtual IEmailBackupPresenter CreateEmailLogPresenter()
		{
			return new EmailLogPresenter(ContextId);
		}

		public virtual IEnterAppPinPresenter CreateEnterAppPinPresenter()
		{
			return new EnterAppPinPresenter(ContextId);
		}

		public virtual IConfigureFooterPresenter CreateConfigureFooterPresenter()
		{
			return new ConfigureFooterPresenter(ContextId);
		}

		/// <summary>
		/// Override to un/register (un)customized validation strategies.
		/// </summary>
		/// <param name="strategyMap">
		/// strategyMap with key the PropertyTypeId and value the specific IValidatorStrategy.
		/// Note that the key can be legacy or a new PropertyTypeId.
		/// </param>
		/// <remarks>PropertyTypeId's can be found in the cloud application or in table "PropertyType".</remarks>
		protected virtual void RegisterCustomValidatorStrategies(IDictionary<string, IValidatorStrategy> strategyMap)
		{
			// Do nothing
		}

		/// <summary>
		/// Override to configure property/claim in TokenResult used for distinguishing between users.
		/// </summary>
		public virtual string GetSubjectIdClaimType()
		{
			// "sub" is the standard OpenID Connect subject identifier claim.
			return "sub";
		}

		/// <summary>
		/// Looks for a restore file in the personal directory; if present, the current database is
		/// backed up, replaced by that file, and marked as restored.
		/// </summary>
		public virtual void RestoreDatabase()
		{
			var restoreDatabasePath = Path.Combine(Settings.PersonalDirectory, RestoreDatabaseFileName);
			if (File.Exists(restoreDatabasePath))
			{
				// Create backup of local database if it exists before restoring new data from restore.sqlite
				var (_, appDatabaseIncluded, _) = CreateDatabaseBackupZip();
				// A missing current database is acceptable, but an existing one that did not make
				// it into the backup zip blocks the restore.
				if (File.Exists(DatabasePath) && !appDatabaseIncluded)
				{
					throw new InvalidOperationException("Failed to backup database, you can't restore without saving the old DB");
				}
				RestoreDatabaseImpl(restoreDatabasePath);
				Log.Info(m => m("Database restored."));
			}
			else
			{
				Log.Debug(m => m("No database found to restore."));
			}
		}
		
		public void EnsureAllAppDirectoriesExist()
		{
			// The two database paths and the personal directory are passed with different flags to
			// EnsureDirectoryExists.
			FileSystem.EnsureDirectoryExists(DatabasePath, false);
			FileSystem.EnsureDirectoryExists(Settings.PersonalDirectory, true);
			FileSystem.EnsureDirectoryExists(LogDatabasePath, false);
		}

		/// <summary>
		/// The marker row is written after the move, so it lands in the restored database, not in
		/// the one it replaced.
		/// </summary>
		private void RestoreDatabaseImpl(string fromDatabasePath)
		{
			MoveDatabaseToRestoreToApplicationDirectory(fromDatabasePath);
			using (var db = DbContextFactory.Create())
			{
				// InsertOrReplace keeps a single "IsRestoredDatabase" row with value "1" even if
				// the same database is restored more than once.
				db.InsertOrReplace(new Models.ApplicationInfo { Name = "IsRestoredDatabase", Value = "1" });
			}
		}

		/// <summary>
		/// Deletes the target first so the move does not collide with an existing file; the restore
		/// file is moved, not copied, so it is gone afterwards and RestoreDatabase will not find it
		/// again.
		/// </summary>
		protected virtual void MoveDatabaseToRestoreToApplicationDirectory(string restoreDatabasePath)
		{
			if (File.Exists(DatabasePath))
			{
				FileSystem.DeleteFile(DatabasePath);
			}

			FileSystem.MoveFile(restoreDatabasePath, DatabasePath);
		}

		/// <summary>
		/// Unlike RestoreDatabase, this writes the stream straight over the database and does not
		/// add the restored marker row.
		/// </summary>
		public void RestoreDatabaseFromStream(Stream fileStream)
		{
			if (File.Exists(DatabasePath))
			{
				// Create backup of local database if it exists before restoring new data from backup-file
				var (_, appDatabaseIncluded, _) = CreateDatabaseBackupZip();
				// Only an existing database needs a backup here, so the check is skipped when no
				// database file is present.
				if (!appDatabaseIncluded)
				{
					throw new InvalidOperationException("Failed to backup database, you can't restore without saving the old DB");
				}
				FileSystem.DeleteFile(DatabasePath);
			}

			FileSystem.CopyTo(DatabasePath, fileStream);
		}

		/// <summary>
		/// Runs only when the database file exists and its stored version differs from
		/// VersionInfo.CurrentVersion.DBVersion; it backs up first, then applies each upgrade
		/// script in order.
		/// </summary>
		public virtual void UpgradeDatabase()
		{
			if (File.Exists(DatabasePath) && IsDatabaseVersionDifferentFromCurrent())
			{
				//Remove all tables, insert default values, create triggers and set new db version if needed

				var (_, appDatabaseIncluded, _) = CreateDatabaseBackupZip();
				if (appDatabaseIncluded)
				{
					string dbVersion;
					DbContext.TryGetDBVersionString(DatabasePath, out dbVersion);
					// A missing or empty version string is treated as "0", so every script from
					// upgrade-1.sql on is applied.
					if (string.IsNullOrEmpty(dbVersion))
					{
						// Force upgrade based on that.
						dbVersion = "0";
					}

					int currentDbInsideDbVersion;
					// If the string is not an integer, TryParse leaves 0, which also starts the
					// upgrade from version 1.
					int.TryParse(dbVersion, out currentDbInsideDbVersion);
					
					// Upgrade the DB in steps, one version at a time
					for (int version = currentDbInsideDbVersion + 1; version <= VersionInfo.CurrentVersion.DBVersion; version++)
					{
						using (var db = DbContextFactory.Create())
						{
							db.ExecuteDBScript($"upgrade-{version}.sql", true);
						}
					}
					
					// The scripts are expected to write the new version into the database; if it
					// still differs after the loop, the upgrade is reported as failed.
					if (IsDatabaseVersionDifferentFromCurrent())
						throw new InvalidOperationException("Version has not been updated in database upgrade script");
				}
				else
				{
					throw new InvalidOperationException("Failed to backup database, you can't upgrade without saving the old DB");
				}

			}
		}

		/// <summary>
		/// Compares as strings, so "05" against a current version of 5 counts as different.
		/// </summary>
		private bool IsDatabaseVersionDifferentFromCurrent()
		{
			if (DbContext.TryGetDBVersionString(DatabasePath, out var currentDatabaseVersion))
			{
				return currentDatabaseVersion != VersionInfo.CurrentVersion.DBVersion.ToString();
			}

			return true; // No version so database must be wrong.
		}

		/// <summary>
		/// Returns false only when the stored version parses as an integer of at least
		/// compareVersion. Example: stored "7" against 7 gives false, "6" gives true, and a missing
		/// or non-numeric value gives true.
		/// </summary>
		public bool IsDatabaseVersionSmallerThen(int compareVersion)
		{
			if (!DbContext.TryGetDBVersionString(DatabasePath, out var currentDatabaseVersion))
			{
				return true; // no version available, assume smaller 
			}

			if (int.TryParse(currentDatabaseVersion, out var currentDatabaseVersionValue))
			{
				if (currentDatabaseVersionValue >= compareVersion)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True only when the ApplicationInfo row written by RestoreDatabaseImpl exists with value
		/// "1".
		/// </summary>
		private static bool IsRestoredDatabase(string databasePath)
		{
			return DbContext.TryGetApplicationInfoValue(databasePath, "IsRestoredDatabase", out var value) && value == "1";
		}

		/// <summary>
		/// Writes all log entries into a temporary text file, zips it into the backup directory,
		/// and deletes the text file in every case. It returns (true, path) on success, (true,
		/// null) when there are no entries, and (false, null) on failure.
		/// </summary>
		public (bool success, string outZipPath) CreateEventLogFileZip(string password = null)
		{
			var backupDirectory = Path.Combine(Settings.PersonalDirectory, BackupDirectoryName);
			FileSystem.EnsureDirectoryExists(backupDirectory, true);
				
			var outZipPath = Path.Combine(backupDirectory, $"EventLogBackup-{Settings.Application}-{DateTime.UtcNow:yyyyMMddTHHmmss}.zip");
			var eventLogPath = Path.Combine(backupDirectory, $"EventLogTextfile-{Settings.Application}-{DateTime.UtcNow:yyyyMMddTHHmmss}.txt");

			try
			{
				List<LogEntry> logs;
				// Buffered entries are written first, so the file holds what was logged just before.
				DbLoggerBuffer.Instance.Flush();
				using (var dbContext = LogDbContext.Create(FileSystem, LogDatabasePath))
				{
					logs = dbContext.GetAllLogEntries();
				}

				if (logs == null || logs.Count == 0)
				{
					Log.Warn(m => m("Unable to create event log zip, no log entries available."));
					// An empty log counts as success without a zip, so callers must check for a
					// null path even when success is true.
					return (true, null);
				}

				var logBuilder = new StringBuilder();
				foreach (var log in logs)
				{
					// Each entry is followed by its exception text on its own line, which may be
					// blank.
					logBuilder.AppendLine($"{log}").AppendLine(log.Exception);
				}
				
				if (string.IsNullOrWhiteSpace(logBuilder.ToString()))
				{
					Log.Error(m => m("Unable to create event log zip, no log entries available."));
					return (false, null);
				}

				// ASCII encoding turns any non-ASCII character in the log into '?'.
				var eventLog = Encoding.ASCII.GetBytes(logBuilder.ToString());
				FileSystem.WriteAllBytes(eventLogPath, eventLog);

                // Create an zip file
				if (string.IsNullOrEmpty(password))
				{
					password = DefaultBackupPassword;
				}

				ZipUtility.CreateZipFile(outZipPath, password, eventLogPath);
			}
			catch (Exception e)
			{
				Log.Error(m => m("Unable to create event log file", e));
				return (false, null);
			}
			finally
			{
				// Runs after both the success and the failure paths, so the unencrypted text file
				// never stays next to the zip.
				if (FileSystem.FileExists(eventLogPath))
				{
					FileSystem.DeleteFile(eventLogPath);
				}
			}

			return (true, outZipPath);
		}

		/// <summary>
		/// Zips a user-stripped copy of the app database and the log database into a timestamped
		/// file under the backup directory. appDatabaseIncluded tells callers whether the app
		/// database made it in, which restore and upgrade require before touching the live file.
		/// </summary>
		public (bool success, bool appDatabaseIncluded, string outZipPath) CreateDatabaseBackupZip(string password = null)
		{
			var backupDirectory = Path.Combine(Settings.PersonalDirectory, BackupDirectoryName);
			FileSystem.EnsureDirectoryExists(backupDirectory, true);
				
			var outZipPath = Path.Combine(backupDirectory, $"DatabaseBackup-{DateTime.UtcNow:yyyyMMddTHHmmss}.zip");

			bool appDatabaseIncluded = false;
			string dbCopyPath = null;
			try
			{
				if (File.Exists(DatabasePath))
				{
					var dbFileName = Path.GetFileNameWithoutExtension(DatabasePath);
					var dbDirectory = new FileInfo(DatabasePath).Directory.FullName;
					// The copy sits next to the live database with a UTC timestamp suffix and is
					// deleted in the finally block once zipped.
					dbCopyPath = Path.Combine(dbDirectory, $"{dbFileName}-{DateTime.UtcNow:yyyyMMddTHHmmss}.db3");
					// Create copy of the database and then delete all users from the copied database.
					using (var db = DbContextFactory.Create())
					{
						if (!db.CopyDatabaseAndDeleteUsersFromCopy(dbCopyPath, FileSystem, Settings))
						{
							// A failed copy is left out of the zip without stopping the backup, so
							// a zip holding only the log database can still be reported as success
							// with appDatabaseIncluded false.
							dbCopyPath = null;
						}
					}
				}

				var filesToZip = new List<string>();
				if (dbCopyPath != null)
				{
					filesToZip.Add(dbCopyPath);
					appDatabaseIncluded = true;
				}

				if (FileSystem.FileExists(LogDatabasePath))
				{
					// Force "unwanted" entities to be persisted in logDb.
					DbLoggerBuffer.Instance.Flush();

					filesToZip.Add(LogDatabasePath);
				}

				// With neither database present no zip is created, and the result is a failure.
				if (!filesToZip.Any())
				{
					Log.Error(m => m("Unable to create backup zip, no databases available."));
					return (false, false, null);
				}

				// Create an zip file
				if (string.IsNullOrEmpty(password))
				{
					password = DefaultBackupPassword;
				}
				ZipUtility.CreateZipFile(outZipPath, password, filesToZip.ToArray());
			}
			catch (Exception e)
			{
				Log.Error(m => m("Unable to backup database", e));
				// Any exception during copy or zip gives (false, false, null), which callers that
				// need the app database treat the same as a missing backup.
				return (false, false, null);
			}
			finally
			{
				if (dbCopyPath != null && FileSystem.FileExists(dbCopyPath))
				{
					FileSystem.DeleteFile(dbCopyPath);
				}
			}

			return (true, appDatabaseIncluded, outZipPath);
		}

		/// <summary>
		/// Wraps any delete failure in an InvalidOperationException that keeps the original
		/// exception as its inner exception.
		/// </summary>
		private void DeleteDatabase(string databasePath)
		{
			try
			{
				FileSystem.DeleteFile(databasePath);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException($"unable to delete database", ex);
			}
		}

		/// <summary>
		/// Lets the settings recompute their connection-dependent directory before the photo and
		/// thumbnail directories derived from it are created.
		/// </summary>
		public void GenerateConnectionDependentDirectory()
		{
			Settings.GenerateConnectionDependentDirectory();
			FileSystem.EnsureDirectoryExists(Settings.PhotoDirectory, true);
			FileSystem.EnsureDirectoryExists(Settings.ThumbnailDirectory, true);
		}

		/// <summary>
		/// Moves pictures to new directory used in next version
		/// </summary>
		public void MoveOldPictureDirectoryToPicturesFolder()
		{
			// Source is PublicDirectory/ConnectionSettingsDependantDirectory/pictures; this
			// differs from the layout handled by MovePicturesToPrivateFolderIfNeeded.
			var connectionDependentOldPicturesDirectory = Path.Combine(Path.Combine(Settings.PublicDirectory, Settings.ConnectionSettingsDependantDirectory), "pictures");
			if (FileSystem.DirectoryExists(connectionDependentOldPicturesDirectory))
			{
				FileSystem.MoveDirectory(connectionDependentOldPicturesDirectory, Settings.PhotoDirectory);
			}
		}

		/// <summary>
		/// Moves pictures to new directory so they cannot be seen by other apps without sdcard permissions.
		/// </summary>
		public void MovePicturesToPrivateFolderIfNeeded()
		{
			if (!Settings.MovedPicturesToPrivateFolder)
			{
				// Source is PublicDirectory/pictures/ConnectionSettingsDependantDirectory.
				var publicDependentOldPicturesDirectory = Path.Combine(Path.Combine(Settings.PublicDirectory, "pictures"), Settings.ConnectionSettingsDependantDirectory);
				if (FileSystem.DirectoryExists(publicDependentOldPicturesDirectory))
				{
					FileSystem.MoveDirectory(publicDependentOldPicturesDirectory, Settings.PhotoDirectory);
					// The flag is set only after an actual move, so if the directory is absent the
					// check runs again on the next call.
					Settings.MovedPicturesToPrivateFolder = true;
				}
			}
		}
		
		/// <summary>
		/// Deletes the user from the database, then removes their stored credentials, then clears
		/// the current user if it was this one. A database failure is rolled back and logged, and
		/// the method returns before credentials or settings are touched.
		/// </summary>
		public void RemoveUser(string userId)
		{
			Log.Info(m => m("RemoveUser - Remove user with id " + userId + " from database and keychain"));
			using (var db = DbContextFactory.Create())
			{				
				try
				{
					db.DeleteUser(userId);
					db.Commit();
					Log.Info(m => m("RemoveUser - User " + userId + " removed from database"));
				}
				catch (Exception e)
				{
					db.Rollback();
					Log.Error(m => m("Exception while deleting user"), e);
					return;
				}
			}

			// OIDC setups keep tokens per user and others keep a password, so only the store in
			// use is cleared.
			if (Settings.IsOidcLoginAvailable)
			{
				OidcKeychain.RemoveUserTokens(userId);
				Log.Info(m => m("Tokens for user " + userId + " removed from SecureStorage"));
			}
			else
			{
				UserPasswordKeychain.RemovePassword(userId);
				Log.Info(m => m("Password for user " + userId + " removed from SecureStorage"));
			}

			if (Settings.CurrentUserId == userId)
			{
				Settings.ClearCurrentUser();
			}
		}
		
		/// <summary>
		/// Builds a new connector on each call from the type given to the constructor, via
		/// Activator.CreateInstance, which needs a public parameterless constructor. Construction
		/// errors and a type that does not implement IBluetoothDeviceConnector both surface as
		/// InvalidOperationException.
		/// </summary>
		public IBluetoothDeviceConnector CreateBluetoothDeviceConnector()
		{
			if(_bluetoothDeviceConnectorType == null)
				throw new ApplicationException("GetBluetoothDeviceConnector: Connector type not set in ObservationApiContext");
			
			object obj;
			try
			{
				obj = Activator.CreateInstance(_bluetoothDeviceConnectorType);
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException($"unable to instantiate object of type: '{_bluetoothDeviceConnectorType.FullName}'", ex);
			}
			
			if(!(obj is IBluetoothDeviceConnector))
				throw new InvalidOperationException($"unable to cast instantiated object of type: '{_bluetoothDeviceConnectorType.FullName}' to a IBluetoothDeviceConnector");

			return (IBluetoothDeviceConnector)obj;
		}

		/// <summary>
		/// One static logger shared by all instances of this class.
		/// </summary>
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
	}
}
