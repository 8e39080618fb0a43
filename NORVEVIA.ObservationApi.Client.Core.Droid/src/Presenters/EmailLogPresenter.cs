using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// Presenter for the E-mail event log dialog
    /// </summary>
    public class EmailLogPresenter : PresenterBase, IEmailBackupPresenter
    {
        private IEmailBackupView _view;

        public EmailLogPresenter(string contextId) : base(contextId)
        {
        }

        /// <summary>
        /// If you supply me your view, we will setup the dialog on-screen and allow send the log by mail
        /// </summary>
        /// <param name="view">the view</param>
        public void OnCreate(IEmailBackupView view)
        {
            // OnCreate must be called before CreateBackup, because CreateBackup calls _view
            // without a null check.
            _view = view;
        }

        /// <summary>
        /// Create the backup and ask the screen to compose a mail
        /// </summary>
        /// <param name="password">password to secure the backup</param>
        public void CreateBackup(string password)
        {
            // This always uses the default context, not the one for this presenter's contextId.
            var context = ObservationApiContextManager.Instance.GetDefaultContext();
            // A log can only be created while a user is signed in. Without one, this throws
            // instead of showing a toast.
            if (string.IsNullOrEmpty(context.Settings.CurrentUserId))
            {
                throw new ApplicationException("Sending the log is only allowed while being signed in.");
            }

            // The password is passed through as entered. The dialog text says an empty value means
            // the default password.
            var result = context.CreateEventLogFileZip(password);

            if (result.success)
            {
                // A successful result with no file means the log was empty. The user is told, and
                // no mail is composed.
                if (result.outZipPath == null)
                {
                    _view.ShowToast("The event log is empty, nothing to mail");
                    return;
                }
                _view.ComposeMail(result.outZipPath);
            }
            else
            {
                _view.ShowToast("Failed to create event log backup");
            }
        }

        /// <summary>
        /// Returns the default mail address to mail the log to
        /// </summary>
        public string RecipentEmailAddress => "support@contoso-support.example";

        /// <summary>
        /// Returns the default mail address subject to mail the log to
        /// </summary>
        public string EmailSubject => $"{ObservationApiContext.Settings.ApplicationName} Event Log";

        /// <summary>
        /// Returns the default mail message body
        /// </summary>
        public string EmailMessage
        {
            // The OS version line comes from the view. If no view is set, that line ends up empty.
            get => $"---------------------------\nApp name: {ObservationApiContext.Settings.ApplicationName} \nApp version: {VersionInfo.CurrentVersion.VersionString} \n{_view?.GetOperatingSystemVersion()}";
        }

        /// <summary>
        /// Returns the description text for this dialog
        /// </summary>
        public string ExplainText => "E-mail a secured event log to Contoso Support for support. Please specify the exact issue in the e-mail so we are able to help you as soon as possible.";

        /// <summary>
        /// Returns the description text for the password fields on this dialog
        /// </summary>
        public string ExplainPasswordText => "Enter a password used to protect your event log. Leave empty to use the default password known by Contoso Support.";

        /// <summary>
        /// Returns a message to be used by platform specific code
        /// to inform the user no mail account could be found
        /// </summary>
        public string NoMailConfiguredMessage
        {
            get => "No mail account configured. Please configure an account and try again or contact support@contoso-support.example for help.";
        }

    }
}
