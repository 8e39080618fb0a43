/*
 * Wraps a progress dialog so the loading indicator closes when the wrapper is disposed, for
 * example at the end of a using block.
 */
using Android.App;

using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class LoadingItemsDialog : ILoadingItemsDialog
    {
        private readonly ProgressDialog _progressDialog;

        public LoadingItemsDialog(ProgressDialog progressDialog)
        {
            _progressDialog = progressDialog;
        }

        public void Dispose()
        {
            // The dialog is never checked for null, so one must be passed in.
            _progressDialog.Dismiss();
        }
    }
}
