/*
 * Buffers log entries in memory and writes them in batches to a SQLite log database through
 * LogDbContext. The single shared instance must be initialized first; until then, recording,
 * flushing and deleting unmarked entries do nothing. RecordLogEntry formats the message, stamps
 * the user, time and app version, attaches details to Error-or-higher entries and queues the
 * entry. Such an entry, or a queue over the buffer limit, triggers Flush. Flush drains the queue
 * and, in one transaction, deletes entries past the age limit and inserts the batch;
 * LogDbContext.Insert then tags the rows before each alert with the alert's guid.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public class DbLoggerBuffer
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so Instance is the only object of this
        /// type.
        /// </summary>
        private static readonly DbLoggerBuffer InstanceImpl = new DbLoggerBuffer();
        /// <summary>
        /// Concurrent so that threads can enqueue while Flush drains the queue.
        /// </summary>
        private readonly ConcurrentQueue<LogEntry> _queue = new ConcurrentQueue<LogEntry>();
        private ILogEntryDetailsProvider _logEntryDetailsProvider;
        private bool _initialized;
        private IFileSystem _fileSystem;
        private string _logDatabasePath;
        private int _maxLogEntryAgeInDays;
        /// <summary>
        /// Rows tagged per alert, counting the alert itself: with 30 and an alert whose id is 100,
        /// untagged rows 71 to 100 get its guid.
        /// </summary>
        private int _prefixRowCount;
        /// <summary>
        /// Flush happens once the count exceeds this, so with 512 it happens on the 513th queued
        /// entry.
        /// </summary>
        private int _maxBufferSize;

        private DbLoggerBuffer()
        {
        }

        public static DbLoggerBuffer Instance => InstanceImpl;

        public IFileSystem FileSystem => _fileSystem;

        public string LogDatabasePath => _logDatabasePath;

        public ILogEntryDetailsProvider LogEntryDetailsProvider => _logEntryDetailsProvider;

        public bool IsInitialized => _initialized;

        public void Initialize(IFileSystem fileSystem, string logDatabasePath, ILogEntryDetailsProvider detailsProvider,
            int maxLogEntryAgeInDays = 3, int prefixRowCount = 30, int maxBufferSize = 512)
        {
            // A repeat call keeps the first settings and skips the null checks, even if its
            // arguments differ.
            if (IsInitialized) return;
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));
            if (logDatabasePath == null) throw new ArgumentNullException(nameof(logDatabasePath));
            if (detailsProvider == null) throw new ArgumentNullException(nameof(detailsProvider));

            _fileSystem = fileSystem;
            _logDatabasePath = logDatabasePath;
            _maxLogEntryAgeInDays = maxLogEntryAgeInDays;
            _prefixRowCount = prefixRowCount;
            _maxBufferSize = maxBufferSize;
            _logEntryDetailsProvider = detailsProvider;
            _initialized = true;
        }

        public void RecordLogEntry(string loggerName, LogLevel logLevel, Action<FormatMessageHandler> formatMessageCallback, Exception e = null)
        {
            if (!IsInitialized) return;

            string message = null;
            // The callback runs synchronously and hands the format and arguments to this handler;
            // if it never calls the handler, message stays null.
            formatMessageCallback(delegate (string format, object[] args)
            {
                message = string.Format(format, args);
            });

            // The enum name in upper case, such as "ERROR", which fits the five-character Level
            // column.
            var logLevelName = $"{logLevel}".ToUpper();

            var entry = new LogEntry
            {
                LogEntryGuid = Guid.NewGuid().ToString(),
                LevelId = (int)logLevel,
                Level = logLevelName,
                Name = loggerName,
                Message = message,
                Username = LogManager.CurrentUser,
                DateTimeCreated = DateTime.UtcNow,
                AppVersion = VersionInfo.CurrentVersion.VersionString
            };
            if (e != null)
            {
                entry.Exception = e.ToString();
            }

            bool needsLogEntryDetails = false;
            // Depends on enum order: Error and every higher level count as alerts, matching the
            // LevelId test in LogDbContext.Insert.
            if (logLevel >= LogLevel.Error)
            {
                needsLogEntryDetails = true;
                LogEntryDetailsProvider.AttachDetailsTo(entry);
            }
            _queue.Enqueue(entry);

            // Always flush alert (>= error) log entries; prevents missing log entries when app crashes. Flush too if buffer is full.
            if (needsLogEntryDetails || _queue.Count > _maxBufferSize)
            {
                Flush();
            }
        }

        public int DeleteAllLogEntries()
        {
            using (var context = CreateLogDbContext())
            {
                return context.DeleteAllLogEntries();
            }
        }

        /// <summary>
        /// Keeps only rows tagged with an alert guid, with their details; returns 0 when not
        /// initialized, otherwise the number of LogEntry rows deleted.
        /// </summary>
        public int DeleteUnmarkedLogEntries()
        {
            if (!IsInitialized) return 0;

            using (var context = CreateLogDbContext())
            {
                return context.DeleteUnmarkedLogEntries();
            }
        }

        private LogDbContext CreateLogDbContext()
        {
            // Each call opens a new connection, creating the file or replacing an unreadable one
            // first; callers dispose it.
            return LogDbContext.Create(FileSystem, LogDatabasePath);
        }

        public void Flush()
        {
            if (!IsInitialized) return;

            // The outer catch also swallows failures from opening the database, so Flush never
            // throws to the logging caller.
            try
            {
                // Only what is queued now is taken; entries added after the loop ends wait for the
                // next flush.
                var bufferedEntries = new List<LogEntry>();
                while (_queue.TryDequeue(out var nextEntry))
                {
                    bufferedEntries.Add(nextEntry);
                }

                using (var db = CreateLogDbContext())
                {
                    // On any exception the transaction is rolled back, so neither the age cleanup
                    // nor a partial insert is kept.
                    db.BeginTransaction();
                    try
                    {
                        // The cutoff is UTC midnight minus the day count, so with 3 days every
                        // entry created before the start of the day three days ago goes.
                        db.DeleteOldLogEntries(_maxLogEntryAgeInDays);
                        db.Insert(bufferedEntries, _prefixRowCount);

                        db.Commit();
                    }
                    catch (Exception)
                    {
                        // ignored
                        db.Rollback();
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
