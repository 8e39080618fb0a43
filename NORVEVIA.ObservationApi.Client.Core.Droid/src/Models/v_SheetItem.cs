namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Attention: must begin with lowercase 'v_' because this is the name of the underlying view in SQLite.
    /// </summary>
    public class v_SheetItem : IDbView
    {
        /// <summary>
        /// Row shape of the SQLite view; property names must match the view's column names for rows
        /// to map.
        /// </summary>
        public string SheetId { get; set; }
        public string ItemId { get; set; }
        public int Sequence { get; set; }
        public bool IsSubitem { get; set; }
        public string ContextInformationId { get; set; }
        public bool HasLocalChanges { get; set; }
        public string ETag { get; set; }
    }
}
