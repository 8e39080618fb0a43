// Stand-in for the Android host (Mono.Android): Android.Graphics.Drawables.Drawable, something that can be drawn
// (plain data here: bounds, alpha, tint colour filter; no drawing).
namespace Android.Graphics.Drawables
{
    public abstract partial class Drawable : Java.Lang.Object
    {
        protected Drawable()
        {
        }

        public virtual Rect Bounds { get; set; } = new Rect();

        public virtual int Alpha { get; set; } = 255;

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        /// <summary>The colour of the last SetColorFilter (null when none).</summary>
        public virtual Color? ColorFilterColor { get; private set; }

        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public virtual void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilterColor = color;
        }

        public virtual void ClearColorFilter()
        {
            ColorFilterColor = null;
        }

        public virtual Drawable Mutate() => this;

        public virtual void SetTint(int tintColor)
        {
            ColorFilterColor = new Color(tintColor);
        }

        public virtual void InvalidateSelf()
        {
        }
    }
}
