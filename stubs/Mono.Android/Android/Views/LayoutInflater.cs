// Stand-in for the Android host (Mono.Android): Android.Views.LayoutInflater. Inflation is done by a hook the host
// fills (it reads the layout XML and builds the view tree); the default builds an empty LinearLayout.
using System;
using Android.Content;

namespace Android.Views
{
    public partial class LayoutInflater : Java.Lang.Object
    {
        /// <summary>
        /// Builds the views of a layout: (context, layout resource id, root, attachToRoot) -> the
        /// result Inflate returns (the root when attached, else the layout's top view). The host replaces it.
        /// </summary>
        public static Func<Context, int, ViewGroup, bool, View> InflateHandler = DefaultInflate;

        protected LayoutInflater(Context context)
        {
            Context = context;
        }

        public virtual Context Context { get; }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public virtual LayoutInflater CloneInContext(Context newContext)
        {
            return new LayoutInflater(newContext);
        }

        public virtual View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            return InflateHandler(Context ?? root?.Context, resource, root, attachToRoot);
        }

        /// <summary>The default (no layout reader): an empty LinearLayout, attached as Android would.</summary>
        public static View DefaultInflate(Context context, int resource, ViewGroup root, bool attachToRoot)
        {
            View view = new Android.Widget.LinearLayout(context);
            if (root != null)
            {
                view.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                if (attachToRoot)
                {
                    root.AddView(view);
                    return root;
                }
            }

            return view;
        }
    }
}
