// Stand-in for the Android host (Mono.Android): Java.Interop.EventHelper, shares one Java listener among a .NET event's handlers.
using System;

namespace Java.Interop
{
    public static partial class EventHelper
    {
        /// <summary>
        /// The first handler creates the listener and hands it to Java; later ones join it.
        /// </summary>
        public static void AddEventHandler<TInterface, TImplementor>(ref WeakReference implementor,
                Func<TImplementor> creator, Action<TInterface> setListener, Action<TImplementor> add)
            where TImplementor : Java.Lang.Object, TInterface
        {
            if (!(implementor?.Target is TImplementor impl))
            {
                impl = creator();
                implementor = new WeakReference(impl, true);
                setListener(impl);
            }
            add(impl);
        }

        /// <summary>
        /// Once the last handler is gone the listener is taken back from Java and disposed.
        /// </summary>
        public static void RemoveEventHandler<TInterface, TImplementor>(ref WeakReference implementor,
                Func<TImplementor, bool> empty, Action<TInterface> unsetListener, Action<TImplementor> remove)
            where TImplementor : Java.Lang.Object, TInterface
        {
            if (!(implementor?.Target is TImplementor impl))
                return;
            remove(impl);
            if (empty(impl))
            {
                unsetListener(impl);
                implementor = null;
                impl.Dispose();
            }
        }
    }
}
