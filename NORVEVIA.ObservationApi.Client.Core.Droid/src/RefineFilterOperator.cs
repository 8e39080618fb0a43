namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// None is -1 so the two real operators keep the values 0 and 1.
    /// </summary>
    public enum RefineFilterOperator
    {
        HasValue,
        NoValue,
        None = -1,
        /// <summary>
        /// A newly chosen filter property starts by showing items that contain a value.
        /// </summary>
        Contains = HasValue
    }
}
