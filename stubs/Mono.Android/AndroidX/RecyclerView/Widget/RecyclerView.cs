// Stand-in for the Android host (AndroidX.RecyclerView): AndroidX.RecyclerView.Widget.RecyclerView and its nested
// Adapter, ViewHolder, LayoutManager, OnScrollListener, ItemDecoration, ItemAnimator.
// The RecyclerView asks its adapter for every item (OnCreateViewHolder/OnBindViewHolder) when
// the adapter is set or reports a change, so all rows exist as children, in position order.
// The work is posted with View.PostHandler (coalesced), as a device does it on the next layout.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;
        public new const long NoId = -1;
        public const int InvalidType = -1;
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;
        public const int Horizontal = 0;
        public const int Vertical = 1;

        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();
        private readonly List<ItemDecoration> itemDecorations = new List<ItemDecoration>();
        private readonly HashSet<int> dirtyPositions = new HashSet<int>();
        private Adapter adapter;
        private LayoutManager layoutManager;
        private ItemAnimator itemAnimator = new DefaultItemAnimator();
        private bool fullRebuildPending;
        private bool postPending;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Raised after the rows were (re)built from the adapter.</summary>
        public event EventHandler RowsChanged;

        public virtual int ScrollState { get; private set; } = ScrollStateIdle;

        public virtual bool HasFixedSize { get; private set; }

        public virtual bool NestedScrollingEnabled { get; set; } = true;

        public virtual void SetHasFixedSize(bool hasFixedSize)
        {
            HasFixedSize = hasFixedSize;
        }

        // ---- adapter ----
        public virtual Adapter GetAdapter() => adapter;

        public virtual void SetAdapter(Adapter newAdapter)
        {
            // Setting the adapter already shown returns at once and keeps the rows as they are;
            // the real view detaches and reattaches it and rebinds every row.
            if (ReferenceEquals(adapter, newAdapter))
            {
                return;
            }

            if (adapter != null)
            {
                adapter.Changed -= OnAdapterChanged;
                adapter.OnDetachedFromRecyclerView(this);
            }

            foreach (var h in holders)
            {
                adapter?.OnViewRecycled(h);
            }

            holders.Clear();
            RemoveAllViews();
            adapter = newAdapter;
            if (adapter != null)
            {
                adapter.Changed += OnAdapterChanged;
                adapter.OnAttachedToRecyclerView(this);
            }

            ScheduleRebuild(true);
        }

        public virtual void SwapAdapter(Adapter newAdapter, bool removeAndRecycleExistingViews)
        {
            // The flag is ignored and this acts exactly as SetAdapter, while the real method keeps
            // the shared view pool for an adapter that uses the same view holders.
            SetAdapter(newAdapter);
        }

        // ---- layout manager ----
        public virtual LayoutManager GetLayoutManager() => layoutManager;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            if (layoutManager != null)
            {
                layoutManager.RecyclerView = null;
            }

            layoutManager = layout;
            if (layoutManager != null)
            {
                layoutManager.RecyclerView = this;
            }

            ScheduleRebuild(true);
        }

        // ---- decorations and animator (kept as data) ----
        public virtual void AddItemDecoration(ItemDecoration decor)
        {
            itemDecorations.Add(decor);
        }

        public virtual void RemoveItemDecoration(ItemDecoration decor)
        {
            itemDecorations.Remove(decor);
        }

        public virtual int ItemDecorationCount => itemDecorations.Count;

        public virtual ItemAnimator GetItemAnimator() => itemAnimator;

        public virtual void SetItemAnimator(ItemAnimator animator)
        {
            itemAnimator = animator;
        }

        // ---- scrolling ----
        public virtual void AddOnScrollListener(OnScrollListener listener)
        {
            if (listener != null)
            {
                scrollListeners.Add(listener);
            }
        }

        public virtual void RemoveOnScrollListener(OnScrollListener listener)
        {
            scrollListeners.Remove(listener);
        }

        public virtual void ClearOnScrollListeners()
        {
            scrollListeners.Clear();
        }

        public virtual void ScrollToPosition(int position)
        {
            layoutManager?.ScrollToPosition(position);
            // OnScrolled(0, 0) reaches listeners at once, before any posted rebuild runs; a device
            // reports it after the next layout, when the visible range has changed.
            DispatchOnScrolled(0, 0);
        }

        public virtual void SmoothScrollToPosition(int position)
        {
            // Jumps at once through Settling back to Idle with a single OnScrolled of dy 1,
            // whatever the direction; a device animates over several frames and reports distances
            // in pixels.
            SetScrollState(ScrollStateSettling);
            layoutManager?.ScrollToPosition(position);
            DispatchOnScrolled(0, 1);
            SetScrollState(ScrollStateIdle);
        }

        /// <summary>Simulates a user's scroll gesture to a position (dragging, scrolled, idle) - for the host.</summary>
        public virtual void UserScrollToPosition(int position)
        {
            int from = (layoutManager as LinearLayoutManager)?.FindFirstVisibleItemPosition() ?? 0;
            SetScrollState(ScrollStateDragging);
            layoutManager?.ScrollToPosition(position);
            DispatchOnScrolled(0, position >= from ? 1 : -1);
            SetScrollState(ScrollStateIdle);
        }

        public virtual void StopScroll()
        {
            SetScrollState(ScrollStateIdle);
        }

        protected void SetScrollState(int state)
        {
            if (ScrollState == state)
            {
                return;
            }

            ScrollState = state;
            OnScrollStateChanged(state);
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrollStateChanged(this, state);
            }
        }

        public virtual void OnScrollStateChanged(int state)
        {
        }

        protected void DispatchOnScrolled(int dx, int dy)
        {
            OnScrolled(dx, dy);
            foreach (var l in scrollListeners.ToArray())
            {
                l.OnScrolled(this, dx, dy);
            }
        }

        public virtual void OnScrolled(int dx, int dy)
        {
        }

        // ---- rows ----
        /// <summary>The view holders of the rows, in position order (a copy).</summary>
        public IReadOnlyList<ViewHolder> ViewHolders => holders.ToArray();

        public virtual ViewHolder FindViewHolderForAdapterPosition(int position)
        {
            // Every row exists here, so any position below the holder count gives a holder, even
            // while a rebuild is still posted; on a device, rows off screen give null.
            return position >= 0 && position < holders.Count ? holders[position] : null;
        }

        public virtual ViewHolder FindViewHolderForLayoutPosition(int position) => FindViewHolderForAdapterPosition(position);

        public virtual ViewHolder FindViewHolderForItemId(long id)
        {
            // Without stable ids every ItemId is NoId, so asking for -1 finds the first row; the
            // real method returns null whenever the adapter has no stable ids.
            return holders.Find(h => h.ItemId == id);
        }

        public virtual ViewHolder GetChildViewHolder(View child)
        {
            // A view that is not a row gives null here; the real method throws when the view is
            // not a direct child.
            return holders.Find(h => ReferenceEquals(h.ItemView, child));
        }

        public virtual ViewHolder FindContainingViewHolder(View view)
        {
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    return GetChildViewHolder(v);
                }
            }

            return null;
        }

        public virtual int GetChildAdapterPosition(View child) => GetChildViewHolder(child)?.AdapterPosition ?? NoPosition;

        public virtual int GetChildLayoutPosition(View child) => GetChildViewHolder(child)?.LayoutPosition ?? NoPosition;

        public virtual View FindContainingItemView(View view) => FindContainingViewHolder(view)?.ItemView;

        private void OnAdapterChanged(object sender, AdapterChangedEventArgs e)
        {
            if (e.Kind == AdapterChangeKind.ItemRangeChanged && !fullRebuildPending && adapter != null && holders.Count == adapter.ItemCount)
            {
                for (int i = e.PositionStart; i < e.PositionStart + e.ItemCount; i++)
                {
                    dirtyPositions.Add(i);
                }

                ScheduleRebuild(false);
            }
            else
            {
                ScheduleRebuild(true);
            }
        }

        private void ScheduleRebuild(bool full)
        {
            fullRebuildPending |= full;
            if (postPending)
            {
                return;
            }

            postPending = true;
            PostHandler(ApplyPendingUpdates, 0);
        }

        /// <summary>Applies pending adapter changes now (also what the posted update runs).</summary>
        public virtual void ApplyPendingUpdates()
        {
            postPending = false;
            bool full = fullRebuildPending;
            fullRebuildPending = false;
            var dirty = new List<int>(dirtyPositions);
            dirtyPositions.Clear();
            if (full)
            {
                RebuildRows();
            }
            else
            {
                foreach (int p in dirty)
                {
                    if (p >= 0 && p < holders.Count)
                    {
                        Bind(holders[p], p);
                    }
                }
            }

            RowsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Makes a holder per adapter item (reusing the holder at the same place when its view type matches) and binds it.</summary>
        public virtual void RebuildRows()
        {
            if (layoutManager == null && adapter != null)
            {
                // as on a device: "No layout manager attached; skipping layout"
                fullRebuildPending = true;
                return;
            }

            if (adapter == null)
            {
                foreach (var h in holders)
                {
                    h.Unbind();
                }

                holders.Clear();
                RemoveAllViews();
                return;
            }

            int count = adapter.ItemCount;
            var old = new List<ViewHolder>(holders);
            holders.Clear();
            for (int i = 0; i < count; i++)
            {
                int type = adapter.GetItemViewType(i);
                ViewHolder holder = null;
                if (i < old.Count && old[i] != null && old[i].ItemViewType == type)
                {
                    holder = old[i];
                    old[i] = null;
                }

                if (holder == null)
                {
                    holder = adapter.OnCreateViewHolder(this, type);
                    if (holder == null)
                    {
                        throw new InvalidOperationException("RecyclerView.Adapter.OnCreateViewHolder returned null");
                    }

                    holder.ItemViewType = type;
                }

                holders.Add(holder);
                Bind(holder, i);
            }

            foreach (var h in old)
            {
                if (h != null)
                {
                    adapter.OnViewRecycled(h);
                    h.Unbind();
                }
            }

            // put the item views in position order
            for (int i = 0; i < holders.Count; i++)
            {
                View v = holders[i].ItemView;
                if (GetChildAt(i) == v)
                {
                    continue;
                }

                if (v.Parent is ViewGroup p)
                {
                    p.RemoveView(v);
                }

                AddView(v, i);
            }

            while (ChildCount > holders.Count)
            {
                RemoveViewAt(ChildCount - 1);
            }
        }

        private void Bind(ViewHolder holder, int position)
        {
            holder.SetPosition(this, position, adapter.HasStableIds ? adapter.GetItemId(position) : NoId);
            // The payload list is always empty, so a payload given to NotifyItemChanged never
            // reaches OnBindViewHolder; a device passes the collected payloads.
            adapter.OnBindViewHolder(holder, position, new List<Java.Lang.Object>());
        }

        // ---------------------------------------------------------------- nested types
        public enum AdapterChangeKind
        {
            DataSetChanged,
            ItemRangeChanged,
            ItemRangeInserted,
            ItemRangeRemoved,
            ItemMoved,
        }

        public partial class AdapterChangedEventArgs : EventArgs
        {
            public AdapterChangedEventArgs(AdapterChangeKind kind, int positionStart, int itemCount, Java.Lang.Object payload = null)
            {
                Kind = kind;
                PositionStart = positionStart;
                ItemCount = itemCount;
                Payload = payload;
            }

            public AdapterChangeKind Kind { get; }
            public int PositionStart { get; }
            public int ItemCount { get; }
            public Java.Lang.Object Payload { get; }
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            private readonly List<AdapterDataObserver> observers = new List<AdapterDataObserver>();

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            /// <summary>Raised by every Notify* call (the RecyclerView showing the adapter listens).</summary>
            public event EventHandler<AdapterChangedEventArgs> Changed;

            public abstract int ItemCount { get; }

            public virtual bool HasStableIds { get; private set; }

            public virtual void SetHasStableIds(bool hasStableIds)
            {
                // No check here; the real method throws when the adapter has registered observers.
                HasStableIds = hasStableIds;
            }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
            {
                OnBindViewHolder(holder, position);
            }

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => NoId;

            public virtual void OnViewRecycled(ViewHolder holder)
            {
            }

            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder)
            {
            }

            public virtual void OnAttachedToRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void OnDetachedFromRecyclerView(RecyclerView recyclerView)
            {
            }

            public virtual void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                // Duplicates and null are added here and unregistering an absent observer does
                // nothing; the real registration throws for a duplicate or null, and unregistering
                // an absent observer throws too.
                observers.Add(observer);
            }

            public virtual void UnregisterAdapterDataObserver(AdapterDataObserver observer)
            {
                observers.Remove(observer);
            }

            private void Raise(AdapterChangedEventArgs e)
            {
                Changed?.Invoke(this, e);
                foreach (var o in observers.ToArray())
                {
                    switch (e.Kind)
                    {
                        case AdapterChangeKind.DataSetChanged: o.OnChanged(); break;
                        case AdapterChangeKind.ItemRangeChanged: o.OnItemRangeChanged(e.PositionStart, e.ItemCount, e.Payload); break;
                        case AdapterChangeKind.ItemRangeInserted: o.OnItemRangeInserted(e.PositionStart, e.ItemCount); break;
                        case AdapterChangeKind.ItemRangeRemoved: o.OnItemRangeRemoved(e.PositionStart, e.ItemCount); break;
                        case AdapterChangeKind.ItemMoved: o.OnItemRangeMoved(e.PositionStart, e.ItemCount, 1); break;
                    }
                }
            }

            public void NotifyDataSetChanged() => Raise(new AdapterChangedEventArgs(AdapterChangeKind.DataSetChanged, 0, ItemCount));

            public void NotifyItemChanged(int position) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeChanged, position, 1));

            public void NotifyItemChanged(int position, Java.Lang.Object payload) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeChanged, position, 1, payload));

            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeChanged, positionStart, itemCount));

            public void NotifyItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeChanged, positionStart, itemCount, payload));

            public void NotifyItemInserted(int position) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeInserted, position, 1));

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeInserted, positionStart, itemCount));

            public void NotifyItemRemoved(int position) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeRemoved, position, 1));

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemRangeRemoved, positionStart, itemCount));

            /// <summary>PositionStart is the old position, ItemCount the new position.</summary>
            public void NotifyItemMoved(int fromPosition, int toPosition) => Raise(new AdapterChangedEventArgs(AdapterChangeKind.ItemMoved, fromPosition, toPosition));
        }

        public abstract partial class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged()
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeChanged(int positionStart, int itemCount, Java.Lang.Object payload)
            {
                OnItemRangeChanged(positionStart, itemCount);
            }

            public virtual void OnItemRangeInserted(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeRemoved(int positionStart, int itemCount)
            {
            }

            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount)
            {
            }
        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            private int position = NoPosition;
            private RecyclerView owner;

            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView), "itemView may not be null");
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            /// <summary>The position in the adapter, or NoPosition when not bound.</summary>
            public int AdapterPosition => owner == null ? NoPosition : position;

            public int BindingAdapterPosition => AdapterPosition;

            public int AbsoluteAdapterPosition => AdapterPosition;

            public int LayoutPosition => position;

            [Obsolete("Use LayoutPosition or AdapterPosition")]
            public int Position => position;

            public int OldPosition { get; private set; } = NoPosition;

            public long ItemId { get; private set; } = NoId;

            public int ItemViewType { get; internal set; } = InvalidType;

            public bool IsRecyclable { get; private set; } = true;

            public void SetIsRecyclable(bool recyclable)
            {
                // A plain flag here; the real one counts nested calls, so each false must be
                // matched by a later true.
                IsRecyclable = recyclable;
            }

            internal void SetPosition(RecyclerView recyclerView, int newPosition, long itemId)
            {
                // Each bind moves the previous position into OldPosition; a device keeps it
                // NoPosition outside the pre-layout of change animations.
                OldPosition = position;
                owner = recyclerView;
                position = newPosition;
                ItemId = itemId;
            }

            internal void Unbind()
            {
                owner = null;
                position = NoPosition;
            }

            public override string ToString() => GetType().Name + "{position=" + position + "}";
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager()
            {
            }

            protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            /// <summary>The RecyclerView using this layout manager.</summary>
            public RecyclerView RecyclerView { get; internal set; }

            public virtual int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;

            public virtual int ChildCount => RecyclerView?.ChildCount ?? 0;

            public virtual View GetChildAt(int index) => RecyclerView?.GetChildAt(index);

            public virtual View FindViewByPosition(int position) => RecyclerView?.FindViewHolderForAdapterPosition(position)?.ItemView;

            public virtual int GetPosition(View view) => RecyclerView?.GetChildLayoutPosition(view) ?? NoPosition;

            public virtual bool CanScrollHorizontally() => false;

            public virtual bool CanScrollVertically() => false;

            public virtual bool IsAutoMeasureEnabled { get; set; } = true;

            public virtual void ScrollToPosition(int position)
            {
            }

            public virtual void RequestLayout()
            {
                RecyclerView?.RequestLayout();
            }
        }

        public abstract partial class OnScrollListener : Java.Lang.Object
        {
            protected OnScrollListener()
            {
            }

            protected OnScrollListener(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
            }

            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
            }
        }

        public abstract partial class ItemDecoration : Java.Lang.Object
        {
        }

        public abstract partial class ItemAnimator : Java.Lang.Object
        {
            public virtual long AddDuration { get; set; } = 120;
            public virtual long ChangeDuration { get; set; } = 250;
            public virtual long MoveDuration { get; set; } = 250;
            public virtual long RemoveDuration { get; set; } = 120;
        }
    }
}
