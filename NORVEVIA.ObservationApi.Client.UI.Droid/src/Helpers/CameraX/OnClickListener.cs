/*
 * Wraps a .NET Action as an Android view click listener.
 */
using System;
using Android.Views;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.CameraX
{
    public class OnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action action;

        public OnClickListener(Action callback)
        {
            action = callback;
        }

        public void OnClick(View v)
        {
            // A null callback makes clicks do nothing.
            action?.Invoke();
        }
    }
}
