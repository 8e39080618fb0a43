namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Restricts a sort view to items only or subitems only; unlike ItemRefinement it has no
    /// combined option.
    /// </summary>
    public enum ObservationSortViewType
    {
        /// <summary>
        /// This view should only return and sort items
        /// </summary>
        Items,
        /// <summary>
        /// This view should only return and sort subitems
        /// </summary>
        Subitems,
    }
}
