namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Selects which entities a session list shows: items, subitems, or both for the overview.
    /// </summary>
    public enum ItemRefinement
    {
        /// <summary>
        /// This se to show the items in a observationsession
        /// </summary>
        Items,
        /// <summary>
        /// This se to show the subitems in a observationsession
        /// </summary>
        Subitems,
        /// <summary>
        /// This is set to show the Overview, 
        /// used on the overview screen. (activity for both items and subitems)
        /// </summary>
        Both,
        /// <summary>
        /// All entities; adding subitems is disabled in this mode
        /// </summary>
        All,
        /// <summary>
        /// Item-only mode in which subitems cannot be edited. Kept apart from Items because
        /// ToString() gives the translation key.
        /// </summary>
        Default
    }
}
