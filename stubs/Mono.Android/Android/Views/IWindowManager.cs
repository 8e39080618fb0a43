// Stand-in for the Android host (Mono.Android): Android.Views.IWindowManager (the activity's WindowManager: its default display).
namespace Android.Views
{
    public partial interface IWindowManager : IViewManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>A plain window manager of one display; views added to it are only recorded.</summary>
    public partial class WindowManager : Java.Lang.Object, IWindowManager
    {
        private readonly System.Collections.Generic.List<View> views = new System.Collections.Generic.List<View>();

        public WindowManager() : this(new Display())
        {
        }

        public WindowManager(Display display)
        {
            DefaultDisplay = display;
        }

        public virtual Display DefaultDisplay { get; }

        public System.Collections.Generic.IReadOnlyList<View> Views => views.ToArray();

        public virtual void AddView(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
            views.Add(view);
        }

        public virtual void UpdateViewLayout(View view, ViewGroup.LayoutParams @params)
        {
            view.LayoutParameters = @params;
        }

        public virtual void RemoveView(View view)
        {
            views.Remove(view);
        }
    }
}
