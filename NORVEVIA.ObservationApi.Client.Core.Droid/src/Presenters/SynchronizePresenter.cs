/*
 * Base presenter that runs at most one synchronization at a time on a background task. Before
 * starting it checks connectivity and the service version, opens a cancellable progress dialog,
 * then checks the backend. It optionally uploads through Synchronize, retrying once, and then
 * always updates local data. The dialog, cancellation source and task live in fields for the
 * length of a run; a continuation disposes and clears them, then calls the subclass hook
 * UpdateViewAfterSyncImpl. Failures become error dialogs, and unauthorized or forbidden errors
 * also remove the user and send the view back to the login screen.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public abstract class SynchronizePresenter : PresenterBase, ISynchronizePresenter
    {
        /// <summary>
        /// These three fields are set when a run starts and reset to null by the continuation when
        /// it ends.
        /// </summary>
        private ISynchronisationDialog _synchronisationDialog;
        private CancellationTokenSource _cancellationToken;
        private Task _synchronizeTask;

        private const string ErrorDialogTitle = "Synchronization";
        private const string ErrorDialogButtonCaption = "OK";
        
        private const string MessageSomethingWentWrong = "Something went wrong during synchronization. Please try again later.";
        
        private const string MessageUnauthorized = "Username/password no longer valid. " +
                                                   "Please sign in again (online) to synchronize. You will be redirected to the login screen.";
        
        private const string MessageUnauthorizedOidc = "Access to your account has expired. Please add your account again.";

        private const string MessageForbidden = "Your user account is not allowed to access data for the configured backend (forbidden)";

        private const string MessageOffline = "Your internet connection appears to be offline. Please make sure your connection is available and try again.";

        private const string MessageTimeout = "A connection timeout occured while downloading the data. " +
                                              "Try increasing the 'Connection timeout' value in the 'Settings' screen.";

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public SynchronizePresenter(string contextId)
            : base(contextId)
        {}

        /// <summary>
        /// Download-only runs skip both the BeforeStartSynchronizeImpl hook and the Synchronize
        /// upload step.
        /// </summary>
        public void StartDownload(ISynchronizableView view)
        {
            ExecuteSynchronisation(view, downloadOnly: true);
        }

        /// <summary>
        /// The subclass hook runs first and may throw before any synchronization state is created.
        /// </summary>
        public void Synchronize(ISynchronizableView view)
        {
            BeforeStartSynchronizeImpl();
            
            ExecuteSynchronisation(view, downloadOnly: false);
        }

        protected void ExecuteSynchronisation(ISynchronizableView view, bool downloadOnly = false)
        {
            if (!ObservationApiContext.Settings.IsOnline)
            {
                view.ShowUnableToSynchronize("Unable to synchronize, no connection available.");
                return;
            }

            // A non-null task is what marks a run as in progress, until the continuation resets
            // it.
            if (_synchronizeTask != null)
            {
                view.ShowUnableToSynchronize("Unable to synchronize, Synchronization process still running. Please wait for it to finish");
                Log.Warn(m => m($"ExecuteSynchronisation - User attempted to start synchronization while _synchronizeTask still exists"));
                return;
            }

            try
            {
                // Also check here, as the synchronization could have taken a long time (waiting for other synchronisation). 
                ObservationApiContext.SynchronizationService.CheckServiceInformationVersion();
            }
            catch (Exception ex)
            {
                // A failed version check shows its message and synchronization does not start.
                view.ShowUnableToSynchronize(ex.Message);
                return;
            }
            
            // Each run gets a fresh cancellation source, which both service calls and the dialog's
            // cancel callback share.
            _cancellationToken = new CancellationTokenSource();

            _synchronisationDialog = view.CreateSynchronisationDialog(
                "Synchronizing, please wait...", 
                "Initializing synchronisation...", 
                CancelSynchronization);

            // One session id is shared by every service call of this run, including the retry.
            string sessionId = Guid.NewGuid().ToString();

            _synchronizeTask = Task.Run(async () =>
            {
                var isAliveResult = await ObservationApiContext.SynchronizationService.CheckIfBackendIsAlive();

                // Returning early from the task body still lets the continuation clean up and
                // refresh the view.
                if (isAliveResult.Unauthorized)
                {
                    view.ShowErrorDialog(ErrorDialogTitle, "Invalid app link.\nPlease request a new app link", ErrorDialogButtonCaption, null);
                    return;
                }
                
                if (!isAliveResult.IsAlive)
                {
                    view.ShowErrorDialog(ErrorDialogTitle, "Unable to connect to backend.\nMake sure you are connected to the internet.", ErrorDialogButtonCaption, null);
                    return;
                }

                SynchronizeResult result = null;
                
                if (!downloadOnly)
                {
                    try
                    {
                        result = await ObservationApiContext.SynchronizationService.Synchronize(_synchronisationDialog, view.UserId, sessionId, _cancellationToken.Token);

                        Log.Debug(m => m("ExecuteSynchronisation - 'Synchronize' completed (1)"));
                    }
                    catch (Exception exception)
                    {
                        Log.Debug(m => m("ExecuteSynchronisation - first synch failed, trying again"));

                        // Let's try once again, since the refresh probably timed out.
                        // No need to refresh.

                        try
                        {
                            // The retry reuses the same dialog, session id and cancellation token
                            // as the first attempt.
                            result = await ObservationApiContext.SynchronizationService.Synchronize(_synchronisationDialog, view.UserId, sessionId, _cancellationToken.Token);
                            
                            Log.Debug(m => m("ExecuteSynchronisation - 'Synchronize' completed (2)"));
                        }
                        catch (Exception ex)
                        {
                            HandleSynchronisationException(view, "unable to synchronize ", ex);
                            // Rethrowing faults the task. The continuation still runs because
                            // ContinueWith is not restricted to successful completion.
                            throw;
                        }
                    }

                    // A cancellation requested during upload skips the local update entirely.
                    if (_cancellationToken.IsCancellationRequested)
                        return;
                }
                
                try
                {
                    await ObservationApiContext.SynchronizationService.UpdateLocalData(_synchronisationDialog, view.UserId, sessionId, _cancellationToken.Token);

                    Log.Debug(m => m("ExecuteSynchronisation - 'UpdateLocalData' completed"));
                }
                catch (OperationCanceledException)
                {
                    Log.Debug(m => m("Updating local data cancelled."));
                }
                catch (AggregateException ae)
                {
                    // The timeout dialog is shown only when every flattened inner exception is a
                    // timeout; any other mix goes through the general handler and is rethrown.
                    if (ae.Flatten().InnerExceptions.ToArray().All((e) => e is SynchronisationServiceTimoutException))
                    {
                        view.ShowErrorDialog(ErrorDialogTitle, MessageTimeout, ErrorDialogButtonCaption, null);
                    }
                    else
                    {
                        HandleSynchronisationException(view, "unable to update local data", ae.Flatten());
                        
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    HandleSynchronisationException(view, "unable to update local data", ex);
                    throw;
                }

                // In download-only runs the result stays null, so both message checks are skipped.
                if (!string.IsNullOrEmpty(result?.PhotoErrorMessage))
                {
                    view.ShowErrorDialog("Photo error", result.PhotoErrorMessage, ErrorDialogButtonCaption, null);
                }
                
                if (!string.IsNullOrEmpty(result?.ShowToUserErrorMessage))
                {
                    view.ShowErrorDialog("Synchronization error", result.ShowToUserErrorMessage, ErrorDialogButtonCaption, null);
                }
            }).ContinueWith(result =>
            {
                _synchronisationDialog.Dispose();
                _synchronisationDialog = null;

                _cancellationToken.Dispose();
                _cancellationToken = null;

                _synchronizeTask = null;

                // State is cleared before this hook, so the subclass can start a new
                // synchronization from it.
                UpdateViewAfterSyncImpl();
            });
        }

        /// <summary>
        /// Unwraps only one level of InnerException and matches exact types, so subclasses of these
        /// exceptions fall through to the generic dialog.
        /// </summary>
        private void HandleSynchronisationException(ISynchronizableView view, string message, Exception e)
        {
            bool isOnline = ObservationApiContext.Settings.IsOnline;

            Exception innerException = e;

            if (e.InnerException != null)
            {
                innerException = e.InnerException;
            }

            if (innerException.GetType() == typeof (UnauthorizedException))
            {
                HandleUnauthorizedException(view, message, e);
                return;
            }

            if (innerException.GetType() == typeof (ForbiddenException))
            {
                HandleForbiddenException(view, message, e);
                return;
            }    
            
            view.ShowErrorDialog(
                ErrorDialogTitle,
                isOnline ? MessageSomethingWentWrong : MessageOffline,
                ErrorDialogButtonCaption,
                null);

            if (isOnline)
            {
                Log.Error(m => m("{0}. Device is online", message), e);
            }
            else
            {
                Log.Warn(m => m("{0} Device is not online.", message), e);
            }
        }

        /// <summary>
        /// The user is removed before the dialog appears, and confirming the dialog navigates to
        /// the login screen. The message text depends on whether OIDC login is available.
        /// </summary>
        private void HandleUnauthorizedException(ISynchronizableView view, string message, Exception e)
        {
            Log.Info(m => m("{0}. User is no longer authorized: {1}", message, view.UserId), e);

            ObservationApiContext.RemoveUser(view.UserId);

            view.ShowErrorDialog(ErrorDialogTitle,
                ObservationApiContext.Settings.IsOidcLoginAvailable ? MessageUnauthorizedOidc : MessageUnauthorized,
                ErrorDialogButtonCaption,
                () => { view.BackToLoginScreen(); });
        }

        private void HandleForbiddenException(ISynchronizableView view, string message, Exception e)
        {
            Log.Info(m => m("{0}. User is not allowed to access resource (forbidden): {1}", message, view.UserId), e);

            ObservationApiContext.RemoveUser(view.UserId);

            view.ShowErrorDialog(ErrorDialogTitle, MessageForbidden, ErrorDialogButtonCaption, () => { view.BackToLoginScreen(); });
        }

        /// <summary>
        /// Registered as the dialog's cancel action. It signals the shared token and updates the
        /// dialog text, and does nothing once a run has ended.
        /// </summary>
        private void CancelSynchronization()
        {
            if (_cancellationToken != null)
            {
                _cancellationToken.Cancel();
            
                _synchronisationDialog?.SetCancelRequestedMessage("Cancelling...");
            }
        }

        /// <summary>
        /// Signals cancellation without touching the dialog.
        /// </summary>
        protected void CancelRunningSynchronisationProcess()
        {
            _cancellationToken?.Cancel();
        }

        /// <summary>
        /// The stored task is the continuation, so this returns only after cleanup and
        /// UpdateViewAfterSyncImpl have run.
        /// </summary>
        protected void WaitOnSynchronisationTaskCompletion()
        {
            _synchronizeTask?.Wait();
        }

        protected abstract void BeforeStartSynchronizeImpl();

        protected abstract void UpdateViewAfterSyncImpl();
    }
}
