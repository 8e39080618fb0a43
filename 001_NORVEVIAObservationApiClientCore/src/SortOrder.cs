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
        NoPhoto = 3
    }
}
