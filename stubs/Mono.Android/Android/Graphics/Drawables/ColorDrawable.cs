// Stand-in for the Android host (Mono.Android): Android.Graphics.Drawables.ColorDrawable, a solid colour.
namespace Android.Graphics.Drawables
{
    public partial class ColorDrawable : Drawable
    {
        public ColorDrawable()
        {
        }

        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public virtual Color Color { get; set; }

        public override string ToString() => "ColorDrawable(" + Color + ")";
    }
}
