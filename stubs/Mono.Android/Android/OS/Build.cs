// Stand-in for the Android host (Mono.Android): Android.OS.Build, what the device and its system are (fixed values of the stand-in device).
namespace Android.OS
{
    public partial class Build : Java.Lang.Object
    {
        public static string Device => "standin";

        public static string Model => "Android host stand-in";

        public partial class VERSION : Java.Lang.Object
        {
            public static string Release => "11";

            public static string Incremental => "standin.1";

            public static string Codename => "REL";

            public static BuildVersionCodes SdkInt => BuildVersionCodes.R;
        }
    }
}
