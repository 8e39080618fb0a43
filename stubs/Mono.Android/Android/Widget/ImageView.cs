// Stand-in for the Android host (Mono.Android): Android.Widget.ImageView: keeps the last image set (resource id or
// drawable), scale type and colour filter.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Widget
{
    public partial class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ImageView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ImageView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Drawable Drawable { get; private set; }

        /// <summary>The resource id of the image last set with SetImageResource (0 otherwise).</summary>
        public virtual int ImageResourceId { get; private set; }

        private ScaleType scaleType = ScaleType.FitCenter;

        public virtual ScaleType GetScaleType() => scaleType;

        public virtual bool AdjustViewBounds { get; set; }

        /// <summary>The colour of the last SetColorFilter (null when none).</summary>
        public virtual Color? ColorFilterColor { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            ImageResourceId = resId;
            Drawable = resId == 0 ? null : new ResourceDrawable(resId);
        }

        public virtual void SetImageDrawable(Drawable drawable)
        {
            Drawable = drawable;
            ImageResourceId = drawable is ResourceDrawable rd ? rd.ResourceId : 0;
        }

        public virtual void SetImageURI(Android.Net.Uri uri)
        {
            ImageUri = uri;
            // Clears the drawable instead of loading the image; Android decodes the uri into a
            // drawable, while this stub keeps only ImageUri.
            Drawable = null;
            ImageResourceId = 0;
        }

        /// <summary>The uri last set with SetImageURI.</summary>
        public virtual Android.Net.Uri ImageUri { get; private set; }

        public virtual void SetScaleType(ScaleType scaleType)
        {
            this.scaleType = scaleType;
        }

        public virtual void SetColorFilter(Color color)
        {
            ColorFilterColor = color;
        }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            // The mode is ignored in this stub and only the colour is kept; Android applies a
            // colour filter using this mode.
            ColorFilterColor = color;
        }

        public virtual void ClearColorFilter()
        {
            ColorFilterColor = null;
        }

        public sealed partial class ScaleType : Java.Lang.Object
        {
            private ScaleType(string name)
            {
                Name = name;
            }

            public static ScaleType Matrix { get; } = new ScaleType("MATRIX");
            public static ScaleType FitXy { get; } = new ScaleType("FIT_XY");
            public static ScaleType FitStart { get; } = new ScaleType("FIT_START");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitEnd { get; } = new ScaleType("FIT_END");
            public static ScaleType Center { get; } = new ScaleType("CENTER");
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType CenterInside { get; } = new ScaleType("CENTER_INSIDE");

            public string Name { get; }

            public override string ToString() => Name;
        }
    }
}
