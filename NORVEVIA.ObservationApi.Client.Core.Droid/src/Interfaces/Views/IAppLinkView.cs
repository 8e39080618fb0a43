/*
 * View contract for applying settings from an app link, with separate dialogs for success, already
 * configured, warnings, errors and invalid URIs.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAppLinkView
    {
        void SaveNewSettings();
        void ShowError(string text);
        void ShowInvalidUriError(string message);
        void ShowSuccessDialog(string message);
        void ShowAlreadyConfiguredDialog(string message);
        void ShowWarningDialog(string message);
    }
}
