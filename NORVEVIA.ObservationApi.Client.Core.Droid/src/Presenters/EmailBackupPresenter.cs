/*
 * Makes a password-protected database backup and hands it to the view so it can be mailed to
 * support. OnCreate must run first, because CreateBackup reports its result through the view
 * stored there. The backup is made by the default context rather than the presenter's own one, and
 * only while a user is signed in. The remaining properties supply the fixed recipient, subject,
 * body and help texts that the view shows.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;


namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class EmailBackupPresenter : PresenterBase, IEmailBackupPresenter
    {
        /// <summary>
        /// Set by OnCreate and null until then.
        /// </summary>
        private IEmailBackupView _view;

        public EmailBackupPresenter(string contextId) : base(contextId)
        {

        }

        public void OnCreate(IEmailBackupView view)
        {
            _view = view;
        }

        public void CreateBackup(string password)
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            // With no signed-in user this throws instead of making a backup.
            if (string.IsNullOrEmpty(context.Settings.CurrentUserId))
            {
                throw new ApplicationException("Backup is only allowed while being signed in.");
            }

            (bool success, _, string backupFilePath) = context.CreateDatabaseBackupZip(password);
            // A zip holding only the log database is sent too.
            if (success)
            {
                // On success the view receives the zip path to attach to the mail.
                _view.ComposeMail(backupFilePath);
            }
            else
            {
                _view.ShowToast("Failed to create database backup");
            }
        }

        public string RecipentEmailAddress => "support@contoso.example";
        public string EmailSubject => $"{ObservationApiContext.Settings.ApplicationName} backup";
        public string EmailMessage => $"---------------------------\n" +
                                                 $"App name: {ObservationApiContext.Settings.ApplicationName} \n" +
                                                 $"App version: {VersionInfo.CurrentVersion.VersionString} \n" +
                                                 $"{_view?.GetOperatingSystemVersion()}";
        public string ExplainText => "E-mail a secured database backup to Contoso Software for support. Please specify the exact issue in the e-mail so we are able to help you as soon as possible.";
        public string ExplainPasswordText => "Enter a password used to protect your backup. Leave empty to use the default password known by Contoso Software.";
        public string NoMailConfiguredMessage => "No mail account configured. Please configure an account and try again or contact support@contoso.example for help.";
    }
}
