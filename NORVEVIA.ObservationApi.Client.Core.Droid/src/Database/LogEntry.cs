using System;
using System.Collections.Generic;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public class LogEntry
    {
        private List<LogEntryDetail> _details = new List<LogEntryDetail>();

        /// <summary>
        /// Assigned by the database on insert; zero until then.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LogEntryId { get; set; }

        /// <summary>
        /// LogEntry Guid (unique) for reference by other LogEntry's (e.g. 'prefix' parent log entry)
        /// </summary>
        public string LogEntryGuid { get; set; }

        /// <summary>
        /// Parent LogEntry Guid for reference, e.g. for Error/Critical log entries which always has a 'prefix' log entry list with 
        /// up to N entries that come before it
        /// </summary>
        public string ParentLogEntryGuid { get; set; }

        public int LevelId { get; set; }

        /// <summary>
        /// Holds the upper-cased LogLevel name.
        /// </summary>
        [MaxLength(5)]
        public string Level { get; set; }

        public string Name { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        public string Username { get; set; }

        public string AppVersion { get; set; }

        public DateTime DateTimeCreated { get; set; }

        /// <summary>
        /// Not stored in LogEntry; kept in LogEntryDetail rows linked by LogEntryId. Setting it to
        /// null makes Insert throw.
        /// </summary>
        [Ignore]
        public List<LogEntryDetail> Details { get => _details; set => _details = value; }

        public override string ToString()
        {
            // An asterisk after the time marks entries linked to a parent error entry.
            return $"{DateTimeCreated.ToLocalTime():dd-MM-yyyy HH:mm:ss}{(string.IsNullOrEmpty(ParentLogEntryGuid) ? "" : "*")} {Level} {Name} {Message}";
        }
    }
}
