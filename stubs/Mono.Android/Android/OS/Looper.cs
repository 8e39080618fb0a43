// Stand-in for the Android host (Mono.Android): Android.OS.Looper, a thread's message loop. There is one: the main
// thread's, run by the host; Handler posts reach it through Application's host hook.
namespace Android.OS
{
    public sealed partial class Looper : Java.Lang.Object
    {
        private static readonly Looper Main = new Looper();

        private Looper()
        {
        }

        public static Looper MainLooper => Main;

        public static Looper MyLooper()
        {
            return Main;
        }

        public static void Prepare()
        {
        }
    }
}
