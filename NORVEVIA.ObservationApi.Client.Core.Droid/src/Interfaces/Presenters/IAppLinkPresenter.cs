/*
 * Declares the presenter for handling an app link. It exposes connection values (URL, API key,
 * name and authority URL), validates a backend URI string against the view, processes a received
 * link, and replaces stored data with new settings.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAppLinkPresenter
    {
        string Url { get; }
        string ApiKey { get; }
        string Name { get; }
        string AuthorityUrl { get; }
        void RemoveAllDataAndSaveNewSettings(IAppLinkView view);
        bool IsValidBackendUri(IAppLinkView view, string uriString);
        void BeforeStartLogin();
        void OnApplinkReceived(IAppLinkView view, string applink);
    }
}
