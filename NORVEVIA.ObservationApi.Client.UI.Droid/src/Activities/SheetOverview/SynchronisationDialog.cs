using Android.App;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// Progress dialog shown while synchronising. The synchronisation runs off the UI thread, so
    /// every dialog change is posted to it. Disposing closes the dialog and tells notifyDisposed.
    /// </summary>
    public class SynchronisationDialog : ISynchronisationDialog
    {
        private readonly Activity _activity;
        private readonly ProgressDialog _progressDialog;
        private readonly INotifyDisposed _notifyDisposed;

        public SynchronisationDialog(Activity activity, ProgressDialog progressDialog, INotifyDisposed notifyDisposed)
        {
            _activity = activity;
            _progressDialog = progressDialog;
            _notifyDisposed = notifyDisposed;
        }

        public void UpdateMessage(string format, params object[] args)
        {
            var message = string.Format(format, args);
            _activity.RunOnUiThread(() => _progressDialog.SetMessage(message));
        }

        public void SetCancelRequestedMessage(string cancellingText)
        {
            _activity.RunOnUiThread(() => _progressDialog.SetMessage(cancellingText));
        }

        public void Dispose()
        {
            _activity.RunOnUiThread(() => _progressDialog.Dismiss());
            _notifyDisposed.NotifyDisposed();
        }
    }
}
