// Stand-in for the Android host (Mono.Android): Android.App.Application, the members the UI library (002) uses, and
// the static hooks of the stand-in host: Host (the IAndroidHost the framework calls), DataDirectory (the app's data folder:
// shared preferences, files, external storage), and main-thread helpers.
using System;
using System.IO;
using Android.Content;
using Android.Content.Res;

namespace Android.App
{
    public partial class Application
    {
        private static IAndroidHost host = new InlineHost();
        private static string dataDirectory;

        /// <summary>The host the framework calls (never null; an InlineHost until the host plugs in its own).</summary>
        public static IAndroidHost Host
        {
            get { return host; }
            set { host = value ?? new InlineHost(); }
        }

        /// <summary>The app's data folder (default: a folder under the temp path). Settable by the host.</summary>
        public static string DataDirectory
        {
            get
            {
                if (dataDirectory == null)
                {
                    dataDirectory = Path.Combine(Path.GetTempPath(), "android-host-data");
                }

                Directory.CreateDirectory(dataDirectory);
                return dataDirectory;
            }
            set { dataDirectory = value; }
        }

        /// <summary>Runs the action on the main thread (through Host).</summary>
        public static void RunOnMainThread(Action action)
        {
            if (action != null)
            {
                Host.RunOnUiThread(action);
            }
        }

        /// <summary>Queues the action on the main thread after the delay (through Host).</summary>
        public static void PostToMainThread(Action action, long delayMillis)
        {
            if (action != null)
            {
                Host.Post(action, delayMillis);
            }
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual void OnTerminate()
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }
    }
}
