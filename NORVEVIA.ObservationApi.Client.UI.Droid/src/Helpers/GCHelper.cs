/*
 * Forces a full collection of all generations, but only on Android 7.0 and 7.1 (API 24 and 25).
 */
using System;
using Android;
using Android.OS;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class GCHelper
    {
        public static void CollectOnNougat()
        {
            if (Build.VERSION.SdkInt == BuildVersionCodes.N || Build.VERSION.SdkInt == BuildVersionCodes.NMr1)
            {
                GC.Collect(GC.MaxGeneration);
            }
        }
    }
}
