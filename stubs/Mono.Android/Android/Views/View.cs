// Stand-in for the Android host (Mono.Android): Android.Views.View, the base of every widget.
// Keeps its state (id, tag, visibility, enabled, layout params, parent) and raises its events
// when the host (or code) calls PerformClick/PerformLongClick/DispatchTouchEvent/RequestFocus.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Views
{
    public partial class View : Java.Lang.Object
    {
        public const int NoId = -1;

        /// <summary>
        /// How View.Post/PostDelayed (and other "run later on the main thread" calls of the
        /// view system: list rows, pager pages, filters, animators) are run: (action, delay in ms).
        /// By default they go to the host's main-thread queue (Application.Host.Post); it may be replaced.
        /// </summary>
        public static Action<Action, long> PostHandler = (action, delayMillis) => Android.App.Application.Host.Post(action, delayMillis);

        /// <summary>Raised for every view created (the host may track views).</summary>
        public static event EventHandler ViewCreated;

        private readonly Dictionary<int, Java.Lang.Object> keyedTags = new Dictionary<int, Java.Lang.Object>();
        private ViewStates visibility = ViewStates.Visible;
        private bool enabled = true;
        private bool focused;
        private IOnClickListener onClickListener;
        private IOnLongClickListener onLongClickListener;
        private IOnTouchListener onTouchListener;
        private IOnFocusChangeListener onFocusChangeListener;
        private ViewTreeObserver viewTreeObserver;

        public View(Context context) : base()
        {
            Context = context;
            OnViewCreated();
        }

        public View(Context context, IAttributeSet attrs) : this(context)
        {
            Attributes = attrs;
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs)
        {
        }

        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context, attrs)
        {
        }

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            OnViewCreated();
        }

        private void OnViewCreated()
        {
            ViewCreated?.Invoke(this, EventArgs.Empty);
        }

        // ---- identity and state ----
        public virtual Context Context { get; protected internal set; }

        /// <summary>The attributes the view was inflated with (null when created in code).</summary>
        public IAttributeSet Attributes { get; protected internal set; }

        public virtual Resources Resources => Context?.Resources;

        public virtual int Id { get; set; } = NoId;

        public virtual Java.Lang.Object Tag { get; set; }

        public virtual void SetTag(int key, Java.Lang.Object tag)
        {
            keyedTags[key] = tag;
        }

        public virtual Java.Lang.Object GetTag(int key)
        {
            return keyedTags.TryGetValue(key, out var tag) ? tag : null;
        }

        public virtual ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                {
                    return;
                }

                visibility = value;
                // Only this view's OnVisibilityChanged runs here; Android also notifies each
                // descendant and requests a new layout and a redraw.
                OnVisibilityChanged(this, value);
            }
        }

        /// <summary>True when this view and all its parents are visible.</summary>
        public virtual bool IsShown
        {
            get
            {
                // A view with no parent counts as shown here when it is Visible; Android returns
                // false once the parent chain ends without reaching the window.
                for (View v = this; v != null; v = v.Parent as View)
                {
                    if (v.Visibility != ViewStates.Visible)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public virtual bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public virtual bool Clickable { get; set; }
        public virtual bool LongClickable { get; set; }
        public virtual bool Focusable { get; set; }
        public virtual bool FocusableInTouchMode { get; set; }
        public virtual bool Activated { get; set; }
        public virtual bool Selected { get; set; }
        public virtual bool Pressed { get; set; }
        public virtual bool DuplicateParentStateEnabled { get; set; }
        public virtual bool SoundEffectsEnabled { get; set; } = true;
        public virtual bool HapticFeedbackEnabled { get; set; } = true;
        public virtual float Alpha { get; set; } = 1f;
        public virtual float Elevation { get; set; }
        public virtual float TranslationX { get; set; }
        public virtual float TranslationY { get; set; }
        public virtual float ScaleX { get; set; } = 1f;
        public virtual float ScaleY { get; set; } = 1f;
        public virtual float Rotation { get; set; }
        public virtual string ContentDescription { get; set; }
        public virtual int MinimumHeight { get; set; }
        public virtual int MinimumWidth { get; set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public virtual IViewParent Parent { get; protected internal set; }

        public virtual View RootView
        {
            get
            {
                View v = this;
                while (v.Parent is View p)
                {
                    v = p;
                }

                return v;
            }
        }

        // ---- background and padding ----
        public virtual Drawable Background { get; set; }

        /// <summary>The last background colour set with SetBackgroundColor (null when none).</summary>
        public Color? BackgroundColor { get; private set; }

        /// <summary>The last background resource id set with SetBackgroundResource (0 when none).</summary>
        public int BackgroundResourceId { get; private set; }

        public virtual void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
            Background = new ColorDrawable(color);
        }

        public virtual void SetBackgroundResource(int resid)
        {
            BackgroundResourceId = resid;
        }

        public virtual void SetBackgroundDrawable(Drawable background)
        {
            Background = background;
        }

        public virtual int PaddingLeft { get; private set; }
        public virtual int PaddingTop { get; private set; }
        public virtual int PaddingRight { get; private set; }
        public virtual int PaddingBottom { get; private set; }

        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        // ---- size and position (no real layout pass: the host may set them) ----
        public virtual int Width { get; set; }
        public virtual int Height { get; set; }
        /// <summary>
        /// Measure does nothing in this stub, so the measured sizes just mirror the Width and
        /// Height set by the host or by Layout; Android sets them while measuring.
        /// </summary>
        public virtual int MeasuredWidth => Width;
        public virtual int MeasuredHeight => Height;
        public virtual int Left { get; set; }
        public virtual int Top { get; set; }
        public virtual int Right => Left + Width;
        public virtual int Bottom => Top + Height;
        public virtual int ScrollX { get; set; }
        public virtual int ScrollY { get; set; }

        public virtual void ScrollTo(int x, int y)
        {
            ScrollX = x;
            ScrollY = y;
        }

        public virtual void ScrollBy(int x, int y)
        {
            ScrollTo(ScrollX + x, ScrollY + y);
        }

        public virtual void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
        }

        /// <summary>
        /// Only stores the bounds; LayoutChange is not raised here, unlike Android, which notifies
        /// layout-change listeners when the bounds change; only RaiseLayoutChange raises it.
        /// </summary>
        public virtual void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Width = r - l;
            Height = b - t;
        }

        /// <summary>
        /// Layout and redraw requests do nothing in this stub, where Android schedules a layout
        /// pass or a redraw.
        /// </summary>
        public virtual void RequestLayout()
        {
        }

        public virtual void Invalidate()
        {
        }

        public virtual void ForceLayout()
        {
        }

        public virtual ViewTreeObserver ViewTreeObserver => viewTreeObserver ??= new ViewTreeObserver(this);

        /// <summary>The window token (non-null while the view is attached); the host may set it.</summary>
        public virtual Android.OS.IBinder WindowToken { get; set; }

        // ---- focus ----
        public virtual bool IsFocused => focused;

        public virtual bool HasFocus => focused || (this is ViewGroup g && g.FindFocus() != null);

        public virtual View FindFocus()
        {
            return focused ? this : null;
        }

        public bool RequestFocus()
        {
            return RequestFocus(FocusSearchDirection.Down);
        }

        public virtual bool RequestFocus(FocusSearchDirection direction)
        {
            // Unlike Android, neither visibility nor the enabled state is checked, and any
            // ViewGroup takes focus itself even when it is not focusable.
            if (!Focusable && !FocusableInTouchMode && !(this is ViewGroup))
            {
                // Android refuses focus to non-focusable views; widgets that take input are focusable.
                return false;
            }

            if (focused)
            {
                return true;
            }

            // only one view in a tree holds the focus
            RootView.FindFocus()?.ClearFocusInternal();
            focused = true;
            OnFocusChanged(true, direction, null);
            return true;
        }

        public virtual void ClearFocus()
        {
            ClearFocusInternal();
        }

        private void ClearFocusInternal()
        {
            if (!focused)
            {
                return;
            }

            focused = false;
            OnFocusChanged(false, FocusSearchDirection.Down, null);
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Rect previouslyFocusedRect)
        {
            var args = new FocusChangeEventArgs(gainFocus);
            FocusChange?.Invoke(this, args);
            onFocusChangeListener?.OnFocusChange(this, gainFocus);
        }

        // ---- events and listeners ----
        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        public event EventHandler<KeyEventArgs> KeyPress;
        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        public bool HasClickListeners => Click != null || onClickListener != null;

        public virtual void SetOnClickListener(IOnClickListener l)
        {
            onClickListener = l;
            Clickable = true;
        }

        public virtual void SetOnLongClickListener(IOnLongClickListener l)
        {
            onLongClickListener = l;
            LongClickable = true;
        }

        public virtual void SetOnTouchListener(IOnTouchListener l)
        {
            onTouchListener = l;
        }

        public virtual void SetOnFocusChangeListener(IOnFocusChangeListener l)
        {
            onFocusChangeListener = l;
        }

        public IOnFocusChangeListener OnFocusChangeListener
        {
            get => onFocusChangeListener;
            set => onFocusChangeListener = value;
        }

        /// <summary>A click: runs the click handlers (event and listener). Returns true when one ran.</summary>
        public virtual bool PerformClick()
        {
            // Both the listener and the Click event run here; in Xamarin.Android the Click event
            // is itself set as the click listener, so each replaces the other.
            bool handled = false;
            if (onClickListener != null)
            {
                onClickListener.OnClick(this);
                handled = true;
            }

            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                handled = true;
            }

            return handled;
        }

        public virtual bool CallOnClick()
        {
            return PerformClick();
        }

        public virtual bool PerformLongClick()
        {
            bool handled = false;
            if (LongClick != null)
            {
                var args = new LongClickEventArgs(true);
                LongClick(this, args);
                handled = args.Handled;
            }

            if (!handled && onLongClickListener != null)
            {
                handled = onLongClickListener.OnLongClick(this);
            }

            return handled;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (onTouchListener != null && Enabled && onTouchListener.OnTouch(this, e))
            {
                return true;
            }

            if (Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            // Any Up event on an enabled view that is clickable or has click handlers clicks here;
            // Android also needs the press to have begun with a Down in this view.
            if (e != null && e.Action == MotionEventActions.Up && Enabled && (Clickable || HasClickListeners))
            {
                return PerformClick();
            }

            return Clickable;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (KeyPress != null)
            {
                var args = new KeyEventArgs(true, e?.KeyCode ?? Keycode.Unknown, e);
                KeyPress(this, args);
                if (args.Handled)
                {
                    return true;
                }
            }

            // Every action other than Down, Multiple included, goes to OnKeyUp here; Android sends
            // Multiple to OnKeyMultiple.
            return e != null && (e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e));
        }

        public virtual bool DispatchKeyEventPreIme(KeyEvent e)
        {
            return OnKeyPreIme(e?.KeyCode ?? Keycode.Unknown, e);
        }

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e)
        {
            return false;
        }

        protected virtual void OnVisibilityChanged(View changedView, ViewStates visibility)
        {
        }

        protected internal void RaiseLayoutChange()
        {
            LayoutChange?.Invoke(this, new LayoutChangeEventArgs(Left, Top, Right, Bottom));
        }

        // ---- finding views ----
        public T FindViewById<T>(int id) where T : View
        {
            return FindViewById(id) as T;
        }

        public View FindViewById(int id)
        {
            return id == NoId ? null : FindViewTraversal(id);
        }

        protected internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public T FindViewWithTag<T>(Java.Lang.Object tag) where T : View
        {
            return FindViewWithTag(tag) as T;
        }

        /// <summary>Finds the view whose tag is this text (a string tag, as android:tag gives).</summary>
        public View FindViewWithTag(string tag)
        {
            return tag == null ? null : FindViewWithTagTraversal(new Java.Lang.String(tag));
        }

        public View FindViewWithTag(Java.Lang.Object tag)
        {
            return tag == null ? null : FindViewWithTagTraversal(tag);
        }

        protected internal virtual View FindViewWithTagTraversal(Java.Lang.Object tag)
        {
            return TagEquals(Tag, tag) ? this : null;
        }

        internal static bool TagEquals(Java.Lang.Object a, Java.Lang.Object b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            return ReferenceEquals(a, b) || a.Equals(b) || (a is Java.Lang.String && b is Java.Lang.String && string.Equals(a.ToString(), b.ToString(), StringComparison.Ordinal));
        }

        // ---- posting to the main thread ----
        public virtual bool Post(Action action)
        {
            PostHandler(action, 0);
            return true;
        }

        public virtual bool PostDelayed(Action action, long delayMillis)
        {
            PostHandler(action, delayMillis);
            return true;
        }

        public virtual bool Post(Java.Lang.IRunnable action)
        {
            return Post(action.Run);
        }

        public virtual bool PostDelayed(Java.Lang.IRunnable action, long delayMillis)
        {
            return PostDelayed(action.Run, delayMillis);
        }

        public virtual bool RemoveCallbacks(Action action)
        {
            // Removes nothing and returns false, so posted actions still run; Android drops the
            // pending action from the queue.
            return false;
        }

        // ---- animation ----
        public virtual ViewPropertyAnimator Animate()
        {
            return new ViewPropertyAnimator(this);
        }

        public virtual void ClearAnimation()
        {
        }

        // ---- misc ----
        public virtual bool PerformHapticFeedback(FeedbackConstants feedbackConstant)
        {
            return true;
        }

        public virtual void GetLocationOnScreen(int[] outLocation)
        {
            // Gives only this view's own Left and Top; Android adds each ancestor's offset, scroll
            // and translation and the window's position on screen.
            if (outLocation != null && outLocation.Length >= 2)
            {
                outLocation[0] = Left;
                outLocation[1] = Top;
            }
        }

        /// <summary>
        /// Does nothing here; Android moves the view to the end of its parent's child list so it
        /// draws on top.
        /// </summary>
        public virtual void BringToFront()
        {
        }

        public override string ToString()
        {
            return GetType().FullName + (Id != NoId ? "#" + Id : string.Empty);
        }

        // ---- nested listener interfaces and event args ----
        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public interface IOnLongClickListener
        {
            bool OnLongClick(View v);
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public interface IOnFocusChangeListener
        {
            void OnFocusChange(View v, bool hasFocus);
        }

        public interface IOnKeyListener
        {
            bool OnKey(View v, Keycode keyCode, KeyEvent e);
        }

        public partial class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public partial class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public partial class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public partial class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }

        public partial class LayoutChangeEventArgs : EventArgs
        {
            public LayoutChangeEventArgs(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            public int Left { get; }
            public int Top { get; }
            public int Right { get; }
            public int Bottom { get; }
        }

        public static class MeasureSpec
        {
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
            {
                return (size & 0x3FFFFFFF) | (int)mode;
            }

            public static int GetSize(int measureSpec)
            {
                return measureSpec & 0x3FFFFFFF;
            }

            public static MeasureSpecMode GetMode(int measureSpec)
            {
                return (MeasureSpecMode)(measureSpec & unchecked((int)0xC0000000));
            }
        }
    }
}
