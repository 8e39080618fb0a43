// Stand-in for the Android host (AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.DefaultItemAnimator (no animation is run).
namespace AndroidX.RecyclerView.Widget
{
    public partial class SimpleItemAnimator : RecyclerView.ItemAnimator
    {
        public virtual bool SupportsChangeAnimations { get; set; } = true;
    }

    public partial class DefaultItemAnimator : SimpleItemAnimator
    {
    }
}
