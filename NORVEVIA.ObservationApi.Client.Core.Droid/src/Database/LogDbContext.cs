using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    /// <summary>
    /// Each instance owns one connection; a static lock serializes its operations across all
    /// instances.
    /// </summary>
    public class LogDbContext : IDisposable
    {
        private static readonly object LockObject = new object();

        private readonly SQLiteConnection _connection;

        protected SQLiteConnection Connection => _connection;

        public static LogDbContext Create(IFileSystem fileSystem, string databasePath)
        {
            // Opening here may delete and recreate an unreadable database file, so existing
            // entries can be lost on Create.
            EnsureDatabaseExists(fileSystem, databasePath);
            return new LogDbContext(databasePath);
        }

        private static void EnsureDatabaseExists(IFileSystem fileSystem, string databasePath)
        {
            if (!fileSystem.FileExists(databasePath))
            {
                // If file doesn't exist yet, just create the used db on this location
                OpenDatabase(databasePath);
                return;
            }

            // Database file already exists. Check validity
            try
            {
                // A throwaway open that creates both tables; an exception here is taken to mean
                // the file is unusable.
                OpenDatabase(databasePath);
            }
            catch (Exception)
            {
                // Database file is corrupted, replace it with a fresh database
                fileSystem.DeleteFile(databasePath);
                OpenDatabase(databasePath);
            }

            // Runs only when the file already existed, including after it was replaced.
            fileSystem.NotifyFileModification(databasePath);
        }

        private static void OpenDatabase(string databasePath)
        {
            using (new LogDbContext(databasePath))
            {
            }
        }

        private LogDbContext(string databasePath)
        {
            // The second argument stores DateTime values as ticks, which the date comparisons in
            // the queries rely on.
            _connection = new SQLiteConnection(databasePath, true);
            _connection.CreateTable<LogEntry>();
            _connection.CreateTable<LogEntryDetail>();
        }

        public void BeginTransaction()
        {
            lock (LockObject)
            {
                _connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            lock (LockObject)
            {
                _connection.Commit();
            }
        }

        public void Rollback()
        {
            lock (LockObject)
            {
                _connection.Rollback();
            }
        }


        public int Insert(List<LogEntry> logEntries, int prefixRowCount)
        {
            lock (LockObject)
            {
                // InsertAll fills LogEntryId on each entry from the autoincrement key, which the
                // detail links and the range update below depend on.
                var count = _connection.InsertAll(logEntries, typeof(LogEntry), true);

                // Insert the log entry details in the same transaction, in bulk for performance
                // Database generates the ids, so first assign these to the details before inserting.
                foreach (var logEntry in logEntries)
                {
                    foreach (var detail in logEntry.Details)
                    {
                        detail.LogEntryId = logEntry.LogEntryId;
                    }
                }
                var logEntryDetails = logEntries.SelectMany(x => x.Details);
                // count is overwritten here, so the method returns the number of detail rows, not
                // log entries.
                count = _connection.InsertAll(logEntryDetails, typeof(LogEntryDetail), true);

                // Each LogEntry with level Error or Critical also gets all LogEntries up to buffer size as a 'prefix' log. Those we need to mark with that guid.
                var alertEntries = logEntries.Where(x => x.LevelId >= (int) LogLevel.Error && x.ParentLogEntryGuid == null)
                    .OrderBy(x => x.LogEntryId).ToArray();
                foreach (var alertEntry in alertEntries)
                {
                    // Marks the error itself and up to prefixRowCount-1 rows before it. For id 100
                    // and 30 this covers ids 71 to 100, including rows from earlier batches.
                    _connection.Execute(
                        "UPDATE LogEntry SET ParentLogEntryGuid = ? WHERE ParentLogEntryGuid IS NULL AND LogEntryId > ? AND LogEntryId <= ?",
                        alertEntry.LogEntryGuid, alertEntry.LogEntryId - prefixRowCount, alertEntry.LogEntryId);
                }

                return count;
            }
        }

        public int DeleteOldLogEntries(int maxAgeInDays)
        {
            lock (LockObject)
            {
                // low-level delete without fetching data first (no details loaded), for performance
                _connection.Execute("DELETE FROM LogEntryDetail WHERE LogEntryId IN (SELECT LogEntryId FROM LogEntry WHERE DateTimeCreated < ?)", DateTime.UtcNow.Date.AddDays(-maxAgeInDays));
                // The cutoff is midnight UTC today minus the age, so with 3 days, entries from the
                // start of the day three days ago onward are kept.
                return _connection.Execute("DELETE FROM LogEntry WHERE DateTimeCreated < ?", DateTime.UtcNow.Date.AddDays(-maxAgeInDays));
            }
        }

        public int DeleteAllLogEntries()
        {
            lock (LockObject)
            {
                // low-level delete without fetching data first (no details loaded), for performance
                _connection.Execute("DELETE FROM LogEntryDetail");
                return _connection.Execute("DELETE FROM LogEntry");
            }
        }

        public int DeleteUnmarkedLogEntries()
        {
            lock (LockObject)
            {
                // low-level delete without fetching data first (no details loaded), for performance
                _connection.Execute("DELETE FROM LogEntryDetail WHERE LogEntryId IN (SELECT LogEntryId FROM LogEntry WHERE ParentLogEntryGuid IS NULL)");
                // Rows tagged as context for an error survive; only untagged entries are removed.
                return _connection.Execute("DELETE FROM LogEntry WHERE ParentLogEntryGuid IS NULL");
            }
        }

        public List<LogEntry> GetLogEntries(DateTime date, bool showDebugEntries)
        {
            lock (LockObject)
            {
                // The trailing "? = ?" compares showDebugEntries to true, so the DEBUG filter is
                // skipped when it is set.
                return _connection.Query<LogEntry>("SELECT * FROM LogEntry WHERE DateTimeCreated >= ? AND DateTimeCreated < ? " +
                    "AND (Level <> ? OR ? = ?) ORDER BY DateTimeCreated DESC", 
                    date.Date, date.Date.AddDays(1), "DEBUG", showDebugEntries, true);
            }
        }

        public List<LogEntry> GetAllLogEntries()
        {
            lock (LockObject)
            {
                return _connection.Query<LogEntry>("SELECT * FROM LogEntry ORDER BY DateTimeCreated DESC");
            }
        }

        public virtual void Dispose()
        {
            _connection.Dispose();
        }
    }
}
