namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// This is a database table holding a named record per Id.
    /// </summary>
    public class ContextInformation : IDbTable
    {
        /// <summary>
        /// The Id of this record
        /// </summary>
        public string ContextInformationId { get; set; }

        /// <summary>
        /// The name of the default template to use when adding an eartag
        /// </summary>
        public string Name { get; set; }
    }
}
