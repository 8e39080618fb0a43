// Stand-in for the Android host (Mono.Android): Android.Views.IViewParent, what a view's Parent is.
namespace Android.Views
{
    public partial interface IViewParent
    {
        IViewParent Parent { get; }

        void RequestLayout();

        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }
}
