// Stand-in for the Android host (Mono.Android): Android.Widget.AbsListView, the base of ListView/GridView.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class AbsListView : AdapterView<IListAdapter>
    {
        private int checkedPosition = AdapterView.InvalidPosition;

        public AbsListView(Context context) : base(context)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public AbsListView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual ChoiceMode ChoiceMode { get; set; }

        public virtual int CheckedItemPosition => checkedPosition;

        /// <summary>
        /// Keeps a single checked position whatever ChoiceMode is set; Android ignores this call
        /// when the mode is None and tracks several positions in Multiple mode.
        /// </summary>
        public virtual void SetItemChecked(int position, bool value)
        {
            if (value)
            {
                checkedPosition = position;
            }
            else if (checkedPosition == position)
            {
                checkedPosition = AdapterView.InvalidPosition;
            }
        }

        public virtual bool IsItemChecked(int position) => position == checkedPosition;

        public virtual void ClearChoices()
        {
            checkedPosition = AdapterView.InvalidPosition;
        }

        public virtual bool FastScrollEnabled { get; set; }

        public virtual bool TextFilterEnabled { get; set; }

        public virtual bool StackFromBottom { get; set; }

        public virtual bool SmoothScrollbarEnabled { get; set; } = true;

        /// <summary>The last position scrolled to (SmoothScrollToPosition/SetSelection).</summary>
        public virtual int ScrolledToPosition { get; private set; }

        /// <summary>
        /// Only records the position; nothing scrolls and no Scroll event is raised, whereas
        /// Android scrolls the list smoothly.
        /// </summary>
        public virtual void SmoothScrollToPosition(int position)
        {
            ScrolledToPosition = position;
        }

        public virtual void SmoothScrollToPositionFromTop(int position, int offset)
        {
            ScrolledToPosition = position;
        }

        public override void SetSelection(int position)
        {
            ScrolledToPosition = position;
            base.SetSelection(position);
        }

        public event EventHandler<ScrollEventArgs> Scroll;

        public event EventHandler<ScrollStateChangedEventArgs> ScrollStateChanged;

        protected void RaiseScroll(int firstVisibleItem, int visibleItemCount, int totalItemCount)
        {
            Scroll?.Invoke(this, new ScrollEventArgs(this, firstVisibleItem, visibleItemCount, totalItemCount));
        }

        protected void RaiseScrollStateChanged(ScrollState state)
        {
            ScrollStateChanged?.Invoke(this, new ScrollStateChangedEventArgs(this, state));
        }

        public partial class ScrollEventArgs : EventArgs
        {
            public ScrollEventArgs(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                View = view;
                FirstVisibleItem = firstVisibleItem;
                VisibleItemCount = visibleItemCount;
                TotalItemCount = totalItemCount;
            }

            public AbsListView View { get; }
            public int FirstVisibleItem { get; }
            public int VisibleItemCount { get; }
            public int TotalItemCount { get; }
        }

        public partial class ScrollStateChangedEventArgs : EventArgs
        {
            public ScrollStateChangedEventArgs(AbsListView view, ScrollState scrollState)
            {
                View = view;
                ScrollState = scrollState;
            }

            public AbsListView View { get; }
            public ScrollState ScrollState { get; }
        }
    }
}
