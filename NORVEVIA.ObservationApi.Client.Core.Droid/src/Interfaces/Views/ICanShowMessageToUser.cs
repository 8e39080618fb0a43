namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    /// <summary>
    /// Every view that want's to be able to show messages to the user needs this interface.
    /// </summary>
    public interface ICanShowMessageToUser
    {
        /// <summary>
        /// buttonText is the label of the single button that closes the message.
        /// </summary>
        void ShowMessageToUser(string title, string message, string buttonText);
    }
}
