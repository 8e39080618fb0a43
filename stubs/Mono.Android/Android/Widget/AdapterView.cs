// Stand-in for the Android host (Mono.Android): Android.Widget.AdapterView and AdapterView<T>: a view whose children
// come from an adapter. Keeps the adapter and the selected position; PerformItemClick raises
// ItemClick, SetSelection raises ItemSelected. List-like subclasses build one child per item
// (RebuildRows) whenever the adapter is set or reports a change, so the rows exist in the tree.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class AdapterView : ViewGroup
    {
        public const int InvalidPosition = -1;
        public const long InvalidRowId = long.MinValue;

        private int selectedPosition = InvalidPosition;

        public AdapterView(Context context) : base(context)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        public virtual IOnItemClickListener OnItemClickListener { get; set; }

        public virtual IOnItemLongClickListener OnItemLongClickListener { get; set; }

        public virtual IOnItemSelectedListener OnItemSelectedListener { get; set; }

        /// <summary>The adapter, untyped.</summary>
        public abstract IAdapter RawAdapter { get; }

        public virtual int Count => RawAdapter?.Count ?? 0;

        public virtual View EmptyView { get; set; }

        public virtual int SelectedItemPosition => selectedPosition;

        public virtual long SelectedItemId => selectedPosition >= 0 && selectedPosition < Count ? RawAdapter.GetItemId(selectedPosition) : InvalidRowId;

        public virtual Java.Lang.Object SelectedItem => selectedPosition >= 0 && selectedPosition < Count ? RawAdapter.GetItem(selectedPosition) : null;

        public virtual View SelectedView => selectedPosition >= 0 ? GetChildAt(selectedPosition - FirstVisiblePosition) : null;

        /// <summary>
        /// This is always 0 in this stub because every item gets a child. In Android it is the
        /// adapter position of the first row on screen, and it changes as the list scrolls.
        /// </summary>
        public virtual int FirstVisiblePosition => 0;

        /// <summary>
        /// This is always the last item in this stub. In Android it is the position of the last row
        /// on screen, so it is usually smaller while items lie off screen.
        /// </summary>
        public virtual int LastVisiblePosition => Count - 1;

        public virtual Java.Lang.Object GetItemAtPosition(int position) => position >= 0 && position < Count ? RawAdapter.GetItem(position) : null;

        public virtual long GetItemIdAtPosition(int position) => position >= 0 && position < Count ? RawAdapter.GetItemId(position) : InvalidRowId;

        public virtual int GetPositionForView(View view)
        {
            for (View v = view; v != null; v = v.Parent as View)
            {
                if (v.Parent == this)
                {
                    int index = IndexOfChild(v);
                    return index < 0 ? InvalidPosition : FirstVisiblePosition + index;
                }
            }

            return InvalidPosition;
        }

        /// <summary>Selects a position and raises ItemSelected (or NothingSelected for -1).</summary>
        public virtual void SetSelection(int position)
        {
            if (position >= Count)
            {
                position = Count - 1;
            }

            bool changed = position != selectedPosition;
            selectedPosition = position;
            if (!changed)
            {
                return;
            }

            if (position >= 0)
            {
                View row = GetChildAt(position - FirstVisiblePosition);
                long id = GetItemIdAtPosition(position);
                OnItemSelectedListener?.OnItemSelected(this, row, position, id);
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, row, position, id));
            }
            else
            {
                OnItemSelectedListener?.OnNothingSelected(this);
                NothingSelected?.Invoke(this, new NothingSelectedEventArgs(this));
            }
        }

        /// <summary>A tap on a row: runs the listener and ItemClick. Returns true when one ran.</summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            bool handled = false;
            if (OnItemClickListener != null)
            {
                OnItemClickListener.OnItemClick(this, view, position, id);
                handled = true;
            }

            if (ItemClick != null)
            {
                ItemClick(this, new ItemClickEventArgs(this, view, position, id));
                handled = true;
            }

            return handled;
        }

        /// <summary>A long press on a row: runs the listener and ItemLongClick.</summary>
        public virtual bool PerformItemLongClick(View view, int position, long id)
        {
            if (OnItemLongClickListener != null && OnItemLongClickListener.OnItemLongClick(this, view, position, id))
            {
                return true;
            }

            if (ItemLongClick != null)
            {
                var args = new ItemLongClickEventArgs(true, this, view, position, id);
                ItemLongClick(this, args);
                return args.Handled;
            }

            return false;
        }

        /// <summary>Rebuilds the child views from the adapter (list-like subclasses override ShowsRows).</summary>
        protected virtual bool ShowsRows => true;

        private bool rebuildPending;

        /// <summary>Asks for the rows to be rebuilt on the main thread (coalesced).</summary>
        protected void RequestRebuild()
        {
            if (!ShowsRows || rebuildPending)
            {
                return;
            }

            rebuildPending = true;
            PostHandler(() =>
            {
                rebuildPending = false;
                RebuildRows();
            }, 0);
        }

        /// <summary>Makes one child per adapter item (reusing the old child at the same place as convertView).</summary>
        public virtual void RebuildRows()
        {
            IAdapter adapter = RawAdapter;
            int count = adapter?.Count ?? 0;
            var old = Children;
            // Every adapter item gets a child here, reusing the old child at the same index when
            // its view type matches. Android list views inflate only the rows that fit on screen
            // and recycle the rest as the list scrolls.
            for (int i = 0; i < count; i++)
            {
                View convert = i < old.Count && adapter.GetItemViewType(i) == GetRowViewType(old[i]) ? old[i] : null;
                if (convert != null)
                {
                    RemoveView(convert);
                }

                View row = adapter.GetView(i, convert, this);
                if (row == null)
                {
                    continue;
                }

                row.SetTag(RowViewTypeKey, new RowType(adapter.GetItemViewType(i)));
                if (row.Parent is ViewGroup p && p != this)
                {
                    p.RemoveView(row);
                }
                else if (row.Parent == this)
                {
                    RemoveView(row);
                }

                AddView(row, i < ChildCount ? i : -1);
            }

            while (ChildCount > count)
            {
                RemoveViewAt(ChildCount - 1);
            }

            // Only the empty view's visibility is switched here. Android also hides the
            // AdapterView itself while the adapter is empty and shows it again once items appear.
            if (EmptyView != null)
            {
                EmptyView.Visibility = count == 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private const int RowViewTypeKey = 0x7f7f0001;

        private int GetRowViewType(View row) => row.GetTag(RowViewTypeKey) is RowType t ? t.ViewType : -1;

        private sealed class RowType : Java.Lang.Object
        {
            public RowType(int viewType)
            {
                ViewType = viewType;
            }

            public int ViewType { get; }
        }

        public interface IOnItemClickListener
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemLongClickListener
        {
            bool OnItemLongClick(AdapterView parent, View view, int position, long id);
        }

        public interface IOnItemSelectedListener
        {
            void OnItemSelected(AdapterView parent, View view, int position, long id);

            void OnNothingSelected(AdapterView parent);
        }

        public partial class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id)
            {
                Handled = handled;
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public partial class NothingSelectedEventArgs : EventArgs
        {
            public NothingSelectedEventArgs(AdapterView parent)
            {
                Parent = parent;
            }

            public AdapterView Parent { get; }
        }
    }

    public abstract partial class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        private T adapter;

        public AdapterView(Context context) : base(context)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public AdapterView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual T Adapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter oldBase)
                {
                    oldBase.DataSetChanged -= OnAdapterDataSetChanged;
                    oldBase.DataSetInvalidated -= OnAdapterDataSetChanged;
                }

                adapter = value;
                if (adapter is BaseAdapter newBase)
                {
                    newBase.DataSetChanged += OnAdapterDataSetChanged;
                    newBase.DataSetInvalidated += OnAdapterDataSetChanged;
                }

                OnAdapterChanged();
            }
        }

        public override IAdapter RawAdapter => adapter;

        protected virtual void OnAdapterChanged()
        {
            RequestRebuild();
        }

        protected virtual void OnAdapterDataSetChanged(object sender, EventArgs e)
        {
            RequestRebuild();
        }
    }
}
