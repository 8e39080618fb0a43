using System;
using Android.Views;
using Google.Android.Material.Snackbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class SnackbarFactory
    {
        /// <summary>
        /// Without an action text the snackbar has no button, even when an action is given. The
        /// caller shows the snackbar.
        /// </summary>
        public static Snackbar MakeSnackbar(View parent, string message, string actionText, Action buttonAction)
        {
            var snackbar = Snackbar.Make(parent, message, Snackbar.LengthLong);
            if (!string.IsNullOrEmpty(actionText))
            {
                snackbar.SetAction(actionText, v => buttonAction?.Invoke());
            }

            return snackbar;
        }
    }
}
