// Stand-in for the Android host (Mono.Android): Android.Views.MenuInflater. Reading the menu XML is done by a hook
// the host fills; the default adds nothing.
using System;
using Android.Content;

namespace Android.Views
{
    public partial class MenuInflater : Java.Lang.Object
    {
        /// <summary>Adds the items of a menu resource to a menu: (context, menu resource id, menu). The host replaces it.</summary>
        public static Action<Context, int, IMenu> InflateHandler = (context, menuRes, menu) => { };

        public MenuInflater(Context context)
        {
            Context = context;
        }

        public virtual Context Context { get; }

        public virtual void Inflate(int menuRes, IMenu menu)
        {
            InflateHandler(Context, menuRes, menu);
        }
    }
}
