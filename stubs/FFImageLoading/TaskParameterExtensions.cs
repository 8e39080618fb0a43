// Stand-in for the Xamarin.FFImageLoading package: TaskParameterExtensions.Into, loads the image into an ImageView
// (the stand-in sets the view's image URI to the file; nothing is decoded).
using System.Threading.Tasks;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public static partial class TaskParameterExtensions
    {
        public static IScheduledWork Into(this TaskParameter parameters, Android.Widget.ImageView imageView)
        {
            if (imageView != null && parameters?.Path != null)
            {
                imageView.SetImageURI(Android.Net.Uri.FromFile(new Java.IO.File(parameters.Path)));
            }

            return new CompletedWork();
        }

        public static Task IntoAsync(this TaskParameter parameters, Android.Widget.ImageView imageView)
        {
            Into(parameters, imageView);
            return Task.CompletedTask;
        }

        private sealed class CompletedWork : IScheduledWork
        {
            public bool IsCancelled => false;

            public bool IsCompleted => true;

            public void Cancel()
            {
            }
        }
    }
}
