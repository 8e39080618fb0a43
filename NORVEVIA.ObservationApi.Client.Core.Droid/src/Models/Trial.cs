/*
 * Stores a trial with its display text, translation key, ETag and the ids of its main, subitem and
 * location property sets.
 */
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Trial : IDbTable, IHasETag
    {
        public string TrialId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string PropertySetId { get; set; }
        public string SubitemPropertySetId { get; set; }
        public string LocationPropertySetId { get; set; }
        public string TranslationKey { get; set; }
        public string ETag { get; set; }
    }
}
