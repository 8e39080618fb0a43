// Stand-in for the Android host (Mono.Android): a drawable loaded from a resource id (what Resources.GetDrawable,
// ContextCompat.GetDrawable and SetImageResource give), remembering the id so the host can name it.
namespace Android.Graphics.Drawables
{
    public partial class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }

        public override string ToString() => "ResourceDrawable(0x" + ResourceId.ToString("x8") + ")";
    }
}
