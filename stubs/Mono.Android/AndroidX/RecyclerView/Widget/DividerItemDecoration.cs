// Stand-in for the Android host (AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.DividerItemDecoration (kept as data).
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.RecyclerView.Widget
{
    public partial class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public DividerItemDecoration(Context context, int orientation)
        {
            Orientation = orientation;
        }

        public virtual int Orientation { get; set; }

        /// <summary>
        /// Null until SetDrawable is called; the real class starts with the theme's list divider.
        /// </summary>
        public virtual Drawable Drawable { get; private set; }

        public virtual void SetDrawable(Drawable drawable)
        {
            Drawable = drawable;
        }
    }
}
