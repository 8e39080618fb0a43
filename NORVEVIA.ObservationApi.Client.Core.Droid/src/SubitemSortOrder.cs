namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// HasSubitems is 0 and NoSubitems is 1, the reverse of declaration order; keep these numbers
    /// if the values are stored.
    /// </summary>
    public enum SubitemSortOrder
    {
        Default = -1,
        NoSubitems = 1,
        HasSubitems = 0,
        /// <summary>
        /// Items with subitems first, the same order as HasSubitems.
        /// </summary>
        SortSubitems = HasSubitems
    }
}
