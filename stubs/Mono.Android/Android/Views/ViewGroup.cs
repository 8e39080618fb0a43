// Stand-in for the Android host (Mono.Android): Android.Views.ViewGroup, a view holding child views,
// and its LayoutParams / MarginLayoutParams.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public partial class ViewGroup : View, IViewParent, IViewManager
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>Raised after a child was added (ChildViewAdded in Android).</summary>
        public event EventHandler<ChildViewAddedEventArgs> ChildViewAdded;

        /// <summary>Raised after a child was removed.</summary>
        public event EventHandler<ChildViewRemovedEventArgs> ChildViewRemoved;

        public virtual DescendantFocusability DescendantFocusability { get; set; } = DescendantFocusability.BeforeDescendants;

        public virtual bool ClipChildren { get; set; } = true;
        public virtual bool ClipToPadding { get; set; } = true;

        public virtual int ChildCount => children.Count;

        /// <summary>The children in order (a copy).</summary>
        public IReadOnlyList<View> Children => children.ToArray();

        public virtual View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual int IndexOfChild(View child)
        {
            return children.IndexOf(child);
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int index)
        {
            AddView(child, index, child?.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, int width, int height)
        {
            var lp = GenerateDefaultLayoutParams();
            lp.Width = width;
            lp.Height = height;
            AddView(child, -1, lp);
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            // Throws ArgumentNullException and InvalidOperationException here; Android throws Java
            // IllegalArgumentException and IllegalStateException for these cases.
            if (child == null)
            {
                throw new ArgumentNullException(nameof(child), "Cannot add a null child view to a ViewGroup");
            }

            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }

            child.LayoutParameters = @params ?? child.LayoutParameters ?? GenerateDefaultLayoutParams();
            // An index past the end appends here; Android throws IndexOutOfBoundsException. A
            // negative index appends in both.
            if (index < 0 || index > children.Count)
            {
                index = children.Count;
            }

            children.Insert(index, child);
            child.Parent = this;
            OnViewAdded(child);
            ChildViewAdded?.Invoke(this, new ChildViewAddedEventArgs(this, child));
        }

        public virtual void UpdateViewLayout(View view, LayoutParams @params)
        {
            // Sets any view's parameters unchecked; Android throws IllegalArgumentException if the
            // view is not a child or the parameters are invalid.
            view.LayoutParameters = @params;
        }

        public virtual void RemoveView(View view)
        {
            int index = children.IndexOf(view);
            if (index >= 0)
            {
                RemoveViewAt(index);
            }
        }

        public virtual void RemoveViewAt(int index)
        {
            if (index < 0 || index >= children.Count)
            {
                return;
            }

            View child = children[index];
            children.RemoveAt(index);
            child.ClearFocus();
            child.Parent = null;
            OnViewRemoved(child);
            ChildViewRemoved?.Invoke(this, new ChildViewRemovedEventArgs(this, child));
        }

        public virtual void RemoveViews(int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                RemoveViewAt(start);
            }
        }

        public virtual void RemoveAllViews()
        {
            while (children.Count > 0)
            {
                RemoveViewAt(children.Count - 1);
            }
        }

        public virtual void RemoveAllViewsInLayout()
        {
            RemoveAllViews();
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        /// <summary>
        /// Ignores attrs and gives WrapContent sizes; Android reads the layout width and height
        /// from the attributes.
        /// </summary>
        public virtual LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return GenerateDefaultLayoutParams();
        }

        public override View FindFocus()
        {
            View own = base.FindFocus();
            if (own != null)
            {
                return own;
            }

            foreach (View child in children)
            {
                View f = child.FindFocus();
                if (f != null)
                {
                    return f;
                }
            }

            return null;
        }

        public override bool RequestFocus(FocusSearchDirection direction)
        {
            if (DescendantFocusability == DescendantFocusability.BlockDescendants || DescendantFocusability == DescendantFocusability.BeforeDescendants && (Focusable || FocusableInTouchMode))
            {
                return (Focusable || FocusableInTouchMode) && base.RequestFocus(direction);
            }

            // Children are tried in list order whatever the direction; Android picks the order
            // from the direction.
            foreach (View child in children)
            {
                if (child.Visibility == ViewStates.Visible && child.RequestFocus(direction))
                {
                    return true;
                }
            }

            return (Focusable || FocusableInTouchMode) && base.RequestFocus(direction);
        }

        /// <summary>
        /// Clears the child's focus and stops; Android forgets its focused child and passes the
        /// call to its parent.
        /// </summary>
        public virtual void ClearChildFocus(View child)
        {
            child?.ClearFocus();
        }

        /// <summary>
        /// Does nothing here; Android records the focused child and passes the request up the tree.
        /// </summary>
        public virtual void RequestChildFocus(View child, View focused)
        {
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        protected internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }

            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        protected internal override View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            if (TagEquals(Tag, tag))
            {
                return this;
            }

            foreach (View child in children)
            {
                View found = child.FindViewWithTagTraversal(tag);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        IViewParent IViewParent.Parent => Parent;

        public partial class LayoutParams : Java.Lang.Object
        {
            public const int FillParent = -1;
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public LayoutParams(LayoutParams source)
            {
                // A null source gives WrapContent sizes here; Android fails on a null source.
                Width = source?.Width ?? WrapContent;
                Height = source?.Height ?? WrapContent;
            }

            /// <summary>
            /// Attributes are ignored; Android reads the width and height from them.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : this(WrapContent, WrapContent)
            {
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual int Width { get; set; }

            public virtual int Height { get; set; }
        }

        public partial class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public MarginLayoutParams(LayoutParams source) : base(source)
            {
                if (source is MarginLayoutParams m)
                {
                    SetMargins(m.LeftMargin, m.TopMargin, m.RightMargin, m.BottomMargin);
                }
            }

            public MarginLayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            protected MarginLayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual int LeftMargin { get; set; }
            public virtual int TopMargin { get; set; }
            public virtual int RightMargin { get; set; }
            public virtual int BottomMargin { get; set; }
            /// <summary>
            /// Start and end simply alias left and right; Android keeps them apart and resolves
            /// them by layout direction.
            /// </summary>
            public virtual int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public virtual int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public virtual void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }

        public partial class ChildViewAddedEventArgs : EventArgs
        {
            public ChildViewAddedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }

        public partial class ChildViewRemovedEventArgs : EventArgs
        {
            public ChildViewRemovedEventArgs(View parent, View child)
            {
                Parent = parent;
                Child = child;
            }

            public View Parent { get; }
            public View Child { get; }
        }
    }
}
