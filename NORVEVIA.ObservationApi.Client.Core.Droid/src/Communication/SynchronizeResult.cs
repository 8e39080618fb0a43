namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    /// <summary>
    /// Ok and the two messages are set independently. Nothing here keeps them consistent with each
    /// other.
    /// </summary>
    public class SynchronizeResult
    {
        /// <summary>
        /// True if sync was successful
        /// </summary>
        public bool Ok { get; set; }

        /// <summary>
        /// Error message for photo synchronization. Null if no photo was synchronized
        /// </summary>
        public string PhotoErrorMessage { get; set; }

        /// <summary>
        /// Error message to show to the user
        /// </summary>
        public string ShowToUserErrorMessage { get; set; }
    }
}
