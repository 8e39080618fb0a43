// Stand-in for the Android host (Mono.Android): Android.Views.Window: the window of an activity or dialog
// (flags, size, soft-input mode, the decor view holding the content, the focused view).
using System;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public partial class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            Context = context;
        }

        public virtual Context Context { get; }

        public virtual WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public virtual WindowManagerFlags Flags => Attributes.Flags;

        /// <summary>The top view of the window (the content view lives inside); the host sets it.</summary>
        public virtual View DecorView { get; set; }

        public virtual View CurrentFocus => DecorView?.FindFocus();

        public virtual IWindowManager WindowManager { get; set; } = new Android.Views.WindowManager();

        public virtual Drawable BackgroundDrawable { get; private set; }

        public event EventHandler AttributesChanged;

        public virtual void AddFlags(WindowManagerFlags flags)
        {
            SetFlags(flags, flags);
        }

        public virtual void ClearFlags(WindowManagerFlags flags)
        {
            SetFlags(0, flags);
        }

        public virtual void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);
            AttributesChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SetLayout(int width, int height)
        {
            Attributes.Width = width;
            Attributes.Height = height;
            AttributesChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SetSoftInputMode(SoftInput mode)
        {
            Attributes.SoftInputMode = mode;
        }

        public virtual void SetGravity(GravityFlags gravity)
        {
            Attributes.Gravity = gravity;
        }

        public virtual void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }

        public virtual void SetBackgroundDrawableResource(int resId)
        {
            BackgroundDrawable = new ResourceDrawable(resId);
        }

        /// <summary>
        /// Does nothing here; Android sets the status bar color.
        /// </summary>
        public virtual void SetStatusBarColor(Android.Graphics.Color color)
        {
        }

        public virtual View FindViewById(int id) => DecorView?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => DecorView?.FindViewById<T>(id);
    }
}
