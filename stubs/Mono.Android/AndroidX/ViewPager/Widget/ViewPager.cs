// Stand-in for the Android host (AndroidX.ViewPager): AndroidX.ViewPager.Widget.ViewPager: shows the pages of its adapter.
// Keeps the current page; asks the adapter for the pages around it (OffscreenPageLimit each
// side, or every page when PopulateAllPages is set), as a device does, and raises PageSelected.
// Populating is posted with View.PostHandler (coalesced), as a device does it on layout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.ViewPager.Widget
{
    public partial class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        /// <summary>When true, every page is instantiated (not just the ones around the current one).</summary>
        public static bool PopulateAllPages = false;

        private readonly List<ItemInfo> items = new List<ItemInfo>();
        private readonly List<IOnPageChangeListener> pageChangeListeners = new List<IOnPageChangeListener>();
        private PagerAdapter adapter;
        private int currentItem;
        private int offscreenPageLimit = 1;
        private bool populatePending;

        public ViewPager(Context context) : base(context)
        {
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        /// <summary>Raised after the pages were (re)populated from the adapter.</summary>
        public event EventHandler Populated;

        public virtual PagerAdapter Adapter
        {
            get => adapter;
            // Unlike the library, switching adapters does not remove the old pages' child views
            // here; only the adapter's DestroyItem calls can take them out of the container.
            set
            {
                if (adapter != null)
                {
                    adapter.DataSetChanged -= OnAdapterDataSetChanged;
                    adapter.StartUpdate(this);
                    foreach (var ii in items)
                    {
                        adapter.DestroyItem(this, ii.Position, ii.Object);
                    }

                    adapter.FinishUpdate(this);
                    items.Clear();
                    currentItem = 0;
                    ScrollTo(0, 0);
                }

                adapter = value;
                if (adapter != null)
                {
                    adapter.DataSetChanged += OnAdapterDataSetChanged;
                    SchedulePopulate();
                }
            }
        }

        public virtual int CurrentItem
        {
            get => currentItem;
            set => SetCurrentItem(value, true);
        }

        public virtual int OffscreenPageLimit
        {
            get => offscreenPageLimit;
            set
            {
                offscreenPageLimit = Math.Max(1, value);
                SchedulePopulate();
            }
        }

        /// <summary>
        /// The margin is only stored here, while the library also lays the pages out again with
        /// this gap between them.
        /// </summary>
        public virtual int PageMargin { get; set; }

        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null || adapter.Count <= 0)
            {
                return;
            }

            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            bool changed = item != currentItem;
            currentItem = item;
            if (changed)
            {
                // Unlike the library, nothing animates here. A smooth scroll reports settling, one
                // scrolled call at offset 0, the selection and idle all at once. The pages are
                // then built by the posted update.
                if (smoothScroll)
                {
                    DispatchScrollState(ScrollStateSettling);
                }

                DispatchPageScrolled(item, 0f, 0);
                DispatchPageSelected(item);
                if (smoothScroll)
                {
                    DispatchScrollState(ScrollStateIdle);
                }
            }

            SchedulePopulate();
        }

        public virtual void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            if (listener != null)
            {
                pageChangeListeners.Add(listener);
            }
        }

        public virtual void RemoveOnPageChangeListener(IOnPageChangeListener listener)
        {
            pageChangeListeners.Remove(listener);
        }

        public virtual void ClearOnPageChangeListeners()
        {
            pageChangeListeners.Clear();
        }

        private void DispatchPageSelected(int position)
        {
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageSelected(position);
            }

            PageSelected?.Invoke(this, new PageSelectedEventArgs(position));
        }

        private void DispatchPageScrolled(int position, float offset, int offsetPixels)
        {
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageScrolled(position, offset, offsetPixels);
            }

            PageScrolled?.Invoke(this, new PageScrolledEventArgs(position, offset, offsetPixels));
        }

        private void DispatchScrollState(int state)
        {
            foreach (var l in pageChangeListeners.ToArray())
            {
                l.OnPageScrollStateChanged(state);
            }

            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(state));
        }

        /// <summary>The page objects the adapter instantiated, by position (a copy).</summary>
        public IReadOnlyList<KeyValuePair<int, Java.Lang.Object>> Pages
        {
            get
            {
                var list = new List<KeyValuePair<int, Java.Lang.Object>>();
                foreach (var ii in items)
                {
                    list.Add(new KeyValuePair<int, Java.Lang.Object>(ii.Position, ii.Object));
                }

                return list;
            }
        }

        /// <summary>The child view showing the current page (null when not populated).</summary>
        public virtual View CurrentPageView
        {
            get
            {
                var ii = items.Find(i => i.Position == currentItem);
                if (ii == null || adapter == null)
                {
                    return null;
                }

                for (int c = 0; c < ChildCount; c++)
                {
                    if (adapter.IsViewFromObject(GetChildAt(c), ii.Object))
                    {
                        return GetChildAt(c);
                    }
                }

                return null;
            }
        }

        private void OnAdapterDataSetChanged(object sender, EventArgs e)
        {
            DataSetChanged();
        }

        /// <summary>
        /// Unlike the library, the current index does not follow its page when GetItemPosition
        /// moves or removes it. The index is only clamped when it falls past the new Count, and no
        /// PageSelected is raised for that change.
        /// </summary>
        private void DataSetChanged()
        {
            if (adapter == null)
            {
                return;
            }

            int count = adapter.Count;
            bool updating = false;
            for (int i = 0; i < items.Count; i++)
            {
                var ii = items[i];
                int newPos = adapter.GetItemPosition(ii.Object);
                if (newPos == PagerAdapter.PositionUnchanged)
                {
                    continue;
                }

                if (!updating)
                {
                    adapter.StartUpdate(this);
                    updating = true;
                }

                if (newPos == PagerAdapter.PositionNone)
                {
                    items.RemoveAt(i);
                    i--;
                    adapter.DestroyItem(this, ii.Position, ii.Object);
                }
                else
                {
                    ii.Position = newPos;
                }
            }

            if (updating)
            {
                adapter.FinishUpdate(this);
            }

            items.Sort((a, b) => a.Position.CompareTo(b.Position));
            if (currentItem >= count)
            {
                currentItem = Math.Max(0, count - 1);
            }

            SchedulePopulate();
        }

        private void SchedulePopulate()
        {
            if (populatePending || adapter == null)
            {
                return;
            }

            populatePending = true;
            PostHandler(() =>
            {
                populatePending = false;
                Populate();
            }, 0);
        }

        /// <summary>Instantiates the pages that should exist and destroys the others (also what the posted update runs).</summary>
        public virtual void Populate()
        {
            if (adapter == null)
            {
                return;
            }

            // The library's populate throws when Count changed without NotifyDataSetChanged and
            // skips the update while detached from a window; this one does neither.
            int count = adapter.Count;
            int start = PopulateAllPages ? 0 : Math.Max(0, currentItem - offscreenPageLimit);
            int end = PopulateAllPages ? count - 1 : Math.Min(count - 1, currentItem + offscreenPageLimit);
            adapter.StartUpdate(this);
            for (int i = 0; i < items.Count; i++)
            {
                var ii = items[i];
                if (ii.Position < start || ii.Position > end || ii.Position >= count)
                {
                    items.RemoveAt(i);
                    i--;
                    adapter.DestroyItem(this, ii.Position, ii.Object);
                }
            }

            for (int p = start; p <= end; p++)
            {
                if (items.Exists(ii => ii.Position == p))
                {
                    continue;
                }

                var obj = adapter.InstantiateItem(this, p);
                items.Add(new ItemInfo { Position = p, Object = obj });
            }

            items.Sort((a, b) => a.Position.CompareTo(b.Position));
            var current = items.Find(ii => ii.Position == currentItem);
            adapter.SetPrimaryItem(this, currentItem, current?.Object);
            adapter.FinishUpdate(this);
            Populated?.Invoke(this, EventArgs.Empty);
        }

        private sealed class ItemInfo
        {
            public int Position;
            public Java.Lang.Object Object;
        }

        public interface IOnPageChangeListener
        {
            void OnPageScrollStateChanged(int state);

            void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

            void OnPageSelected(int position);
        }

        public partial class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public partial class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }

        public partial class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }
    }
}
