/*
 * Key/value row in the LogEntryDetail table, linked by LogEntryId, which LogDbContext.Insert sets
 * after the parent row gets its generated id.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public class LogEntryDetail
    {
        [PrimaryKey, AutoIncrement]
        public int LogEntryDetailId { get; set; }
        
        public string LogEntryDetailGuid { get; set; }
        
        public int LogEntryId { get; set; }
        
        public string Key { get; set; }
        
        public string Value { get; set; }
    }
}
