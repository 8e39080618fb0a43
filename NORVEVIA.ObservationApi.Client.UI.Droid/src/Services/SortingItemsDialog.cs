/*
 * Wraps an existing ProgressDialog as an ISortingItemsDialog. Disposing it dismisses the dialog
 * and then calls GCHelper.CollectOnNougat, so a using block closes the dialog when its work ends.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using Android.App;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Services {
    public class SortingItemsDialog : ISortingItemsDialog {

        private readonly ProgressDialog _progressDialog;

        public SortingItemsDialog(ProgressDialog progressDialog) {
            this._progressDialog = progressDialog;
        }

        public void Dispose() {
            _progressDialog.Dismiss();
            GCHelper.CollectOnNougat();
        }
    }
}
