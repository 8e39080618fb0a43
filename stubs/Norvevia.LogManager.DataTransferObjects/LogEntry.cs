// Stand-in for the Norvevia.LogManager.DataTransferObjects package: LogEntry, one log line sent to the log server.
using System;

namespace Norvevia.LogManager.DataTransferObjects
{
    public class LogEntry
    {
        public string LogEntryId { get; set; }

        public string ParentLogEntryId { get; set; }

        public DateTime DateTimeCreated { get; set; }

        public LogLevel LogLevel { get; set; }

        public string ApplicationName { get; set; }

        public string ApplicationVersion { get; set; }

        public string BackendUri { get; set; }

        public string ApiKey { get; set; }

        public string DeviceId { get; set; }

        public string Username { get; set; }

        public string Logger { get; set; }

        public string Message { get; set; }

        public string Exception { get; set; }

        public LogEntryDetail[] Details { get; set; }
    }
}
