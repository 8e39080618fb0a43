/*
 * Declares the presenter for emailing a backup. OnCreate receives the view and CreateBackup takes
 * a password. Read-only texts supply the recipient, subject, body, explanations and the message
 * for when no mail is configured.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IEmailBackupPresenter
    {
        void OnCreate(IEmailBackupView view);
        void CreateBackup(string password);
        string RecipentEmailAddress { get; }
        string EmailSubject { get; }
        string EmailMessage { get; }
        string ExplainText { get; }
        string ExplainPasswordText { get; }
        string NoMailConfiguredMessage { get; }
    }
}
