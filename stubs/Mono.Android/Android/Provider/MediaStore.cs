// Stand-in for the Android host (Mono.Android): Android.Provider.MediaStore, the names of the camera/gallery contract.
namespace Android.Provider
{
    public sealed partial class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ActionVideoCapture = "android.media.action.VIDEO_CAPTURE";
        public const string ExtraOutput = "output";

        public sealed partial class Images
        {
            public sealed partial class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                public static Android.Net.Uri InternalContentUri { get; } = Android.Net.Uri.Parse("content://media/internal/images/media");
            }
        }
    }
}
