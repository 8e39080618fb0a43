// Stand-in for the Xamarin.FFImageLoading package: FFImageLoading.Views.ImageViewAsync, an ImageView the loader
// fills (the UI library imports the namespace).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace FFImageLoading.Views
{
    public partial class ImageViewAsync : Android.Widget.ImageView
    {
        public ImageViewAsync(Context context)
            : base(context)
        {
        }

        public ImageViewAsync(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public ImageViewAsync(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
