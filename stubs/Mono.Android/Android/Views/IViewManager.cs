// Stand-in for the Android host (Mono.Android): Android.Views.IViewManager (adding and removing child views).
namespace Android.Views
{
    public partial interface IViewManager
    {
        void AddView(View view, ViewGroup.LayoutParams @params);

        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);

        void RemoveView(View view);
    }
}
