// Stand-in for the Android host (AndroidX.DrawerLayout): AndroidX.DrawerLayout.Widget.DrawerLayout,
// a layout with a slide-in drawer. OpenDrawer/CloseDrawer change the state at once and tell the
// listeners (slide offset, opened/closed, state changes) as a finished slide would.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

namespace AndroidX.DrawerLayout.Widget
{
    public partial class DrawerLayout : ViewGroup
    {
        public const int StateIdle = 0;
        public const int StateDragging = 1;
        public const int StateSettling = 2;
        public const int LockModeUnlocked = 0;
        public const int LockModeLockedClosed = 1;
        public const int LockModeLockedOpen = 2;

        private readonly List<IDrawerListener> listeners = new List<IDrawerListener>();
        private readonly HashSet<int> openDrawers = new HashSet<int>();
        private IDrawerListener legacyListener;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DrawerLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected DrawerLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<DrawerOpenedEventArgs> DrawerOpened;
        public event EventHandler<DrawerClosedEventArgs> DrawerClosed;
        public event EventHandler<DrawerSlideEventArgs> DrawerSlide;
        public event EventHandler<DrawerStateChangedEventArgs> DrawerStateChanged;

        public virtual int DrawerLockMode { get; set; }

        [Obsolete("Use AddDrawerListener")]
        public virtual void SetDrawerListener(IDrawerListener listener)
        {
            if (legacyListener != null)
            {
                listeners.Remove(legacyListener);
            }

            legacyListener = listener;
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        public virtual void AddDrawerListener(IDrawerListener listener)
        {
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        public virtual void RemoveDrawerListener(IDrawerListener listener)
        {
            listeners.Remove(listener);
        }

        private static int Side(int gravity)
        {
            var g = (GravityFlags)gravity;
            // Start always counts as left and End as right here, whereas AndroidX resolves them by
            // layout direction; any gravity lacking the right bits, NoGravity included, means
            // left.
            return (g & GravityFlags.Right) == GravityFlags.Right || (g & GravityFlags.End) == GravityFlags.End ? (int)GravityFlags.Right : (int)GravityFlags.Left;
        }

        /// <summary>The drawer view of a side: the child whose layout gravity names that side (null when none).</summary>
        public virtual View FindDrawerView(int gravity)
        {
            int side = Side(gravity);
            for (int i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.LayoutParameters is LayoutParams lp && lp.Gravity != GravityFlags.NoGravity && Side((int)lp.Gravity) == side)
                {
                    return child;
                }
            }

            return null;
        }

        public virtual bool IsDrawerOpen(int drawerGravity) => openDrawers.Contains(Side(drawerGravity));

        public virtual bool IsDrawerOpen(GravityFlags drawerGravity) => IsDrawerOpen((int)drawerGravity);

        /// <summary>
        /// A view that is not a drawer counts as the left side here, where AndroidX throws.
        /// </summary>
        public virtual bool IsDrawerOpen(View drawer) => drawer != null && openDrawers.Contains(GravityOf(drawer));

        /// <summary>
        /// Same as IsDrawerOpen here, since a drawer is never part way out; AndroidX also reports a
        /// drawer that is still sliding.
        /// </summary>
        public virtual bool IsDrawerVisible(int drawerGravity) => IsDrawerOpen(drawerGravity);

        private int GravityOf(View drawer) => drawer.LayoutParameters is LayoutParams lp ? Side((int)lp.Gravity) : (int)GravityFlags.Left;

        public virtual void OpenDrawer(int gravity) => Move(Side(gravity), true);

        public virtual void OpenDrawer(GravityFlags gravity) => OpenDrawer((int)gravity);

        public virtual void OpenDrawer(View drawerView) => Move(GravityOf(drawerView), true);

        public virtual void CloseDrawer(int gravity) => Move(Side(gravity), false);

        public virtual void CloseDrawer(GravityFlags gravity) => CloseDrawer((int)gravity);

        public virtual void CloseDrawer(View drawerView) => Move(GravityOf(drawerView), false);

        public virtual void CloseDrawers()
        {
            foreach (var side in new List<int>(openDrawers))
            {
                Move(side, false);
            }
        }

        private void Move(int side, bool open)
        {
            if (openDrawers.Contains(side) == open)
            {
                return;
            }

            // With no drawer on that side, the layout itself is passed to listeners and the state
            // still changes, where AndroidX throws.
            View drawer = FindDrawerView(side) ?? this;
            DispatchState(StateSettling);
            // Listeners see one fixed slide of 0.5 and then the end offset, not AndroidX's stream
            // of animation frames.
            DispatchSlide(drawer, 0.5f);
            DispatchSlide(drawer, open ? 1f : 0f);
            if (open)
            {
                openDrawers.Add(side);
                foreach (var l in listeners.ToArray())
                {
                    l.OnDrawerOpened(drawer);
                }

                DrawerOpened?.Invoke(this, new DrawerOpenedEventArgs(drawer));
            }
            else
            {
                openDrawers.Remove(side);
                foreach (var l in listeners.ToArray())
                {
                    l.OnDrawerClosed(drawer);
                }

                DrawerClosed?.Invoke(this, new DrawerClosedEventArgs(drawer));
            }

            DispatchState(StateIdle);
        }

        private void DispatchSlide(View drawer, float offset)
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnDrawerSlide(drawer, offset);
            }

            DrawerSlide?.Invoke(this, new DrawerSlideEventArgs(drawer, offset));
        }

        private void DispatchState(int state)
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnDrawerStateChanged(state);
            }

            DrawerStateChanged?.Invoke(this, new DrawerStateChangedEventArgs(state));
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        public interface IDrawerListener
        {
            void OnDrawerClosed(View drawerView);

            void OnDrawerOpened(View drawerView);

            void OnDrawerSlide(View drawerView, float slideOffset);

            void OnDrawerStateChanged(int newState);
        }

        public abstract partial class SimpleDrawerListener : Java.Lang.Object, IDrawerListener
        {
            public virtual void OnDrawerClosed(View drawerView)
            {
            }

            public virtual void OnDrawerOpened(View drawerView)
            {
            }

            public virtual void OnDrawerSlide(View drawerView, float slideOffset)
            {
            }

            public virtual void OnDrawerStateChanged(int newState)
            {
            }
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(int width, int height, int gravity) : base(width, height)
            {
                Gravity = (GravityFlags)gravity;
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }

            public virtual GravityFlags Gravity { get; set; } = GravityFlags.NoGravity;
        }

        public partial class DrawerOpenedEventArgs : EventArgs
        {
            public DrawerOpenedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public partial class DrawerClosedEventArgs : EventArgs
        {
            public DrawerClosedEventArgs(View drawerView)
            {
                DrawerView = drawerView;
            }

            public View DrawerView { get; }
        }

        public partial class DrawerSlideEventArgs : EventArgs
        {
            public DrawerSlideEventArgs(View drawerView, float slideOffset)
            {
                DrawerView = drawerView;
                SlideOffset = slideOffset;
            }

            public View DrawerView { get; }

            public float SlideOffset { get; }
        }

        public partial class DrawerStateChangedEventArgs : EventArgs
        {
            public DrawerStateChangedEventArgs(int newState)
            {
                NewState = newState;
            }

            public int NewState { get; }
        }
    }
}
