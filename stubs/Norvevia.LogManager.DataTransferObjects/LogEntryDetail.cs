// Stand-in for the Norvevia.LogManager.DataTransferObjects package: LogEntryDetail, a key and value attached to a log entry.
namespace Norvevia.LogManager.DataTransferObjects
{
    public class LogEntryDetail
    {
        public string LogEntryDetailId { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
