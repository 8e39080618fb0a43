using Android.Content;
using Android.Util;
using AndroidX.RecyclerView.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// RecyclerView without an item animator, so changed rows are redrawn in place instead of
    /// fading, which would flicker on every value update.
    /// </summary>
    public class RecyclerViewNoAnimations : RecyclerView
    {
        public RecyclerViewNoAnimations(Context context) : base(context)
        {
            SetItemAnimator(null);
        }

        public RecyclerViewNoAnimations(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetItemAnimator(null);
        }
    }
}
