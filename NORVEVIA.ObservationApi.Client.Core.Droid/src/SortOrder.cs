namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Values are explicit because they may be persisted or compared as ints; Default is -1,
    /// outside the 0 to 3 range.
    /// </summary>
    public enum SortOrder
    {
        Ascending,
        Descending,
        Default = -1,
        HasPhoto = 2,
        NoPhoto = 3,
        /// <summary>
        /// Same sort as Ascending, set when a new sort property is chosen.
        /// </summary>
        Asc = Ascending,
        /// <summary>
        /// No sort property: the default order, so it must not fall through to the photo sort.
        /// </summary>
        None = Default
    }
}
