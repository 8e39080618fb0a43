/*
 * Composes an email with a backup file path and reports the OS version.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IEmailBackupView
    {
        string GetOperatingSystemVersion();

        void ComposeMail(string pathToBackup);

        void ShowToast(string message);
    }
}
