// Stand-in for the Android host (Mono.Android): Android.Widget.EditText: an editable TextView (focusable, selection).
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Init();
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            Focusable = true;
            FocusableInTouchMode = true;
            Clickable = true;
            InputType = InputTypes.ClassText;
        }

        /// <summary>
        /// Each read gives a fresh copy of Text in this stub, so edits to it never reach the view;
        /// Android returns the view's own editable buffer.
        /// </summary>
        public override IEditable EditableText => new SpannableStringBuilder(Text);

        public virtual void SetSelection(int index)
        {
            // Out-of-range indices are clamped to 0..Text.Length in both overloads here; Android
            // throws IndexOutOfBoundsException instead.
            SelectionStart = SelectionEnd = Math.Max(0, Math.Min(index, Text.Length));
        }

        public virtual void SetSelection(int start, int stop)
        {
            SelectionStart = Math.Max(0, Math.Min(start, Text.Length));
            SelectionEnd = Math.Max(0, Math.Min(stop, Text.Length));
        }

        public virtual void SelectAll()
        {
            SetSelection(0, Text.Length);
        }

        protected override void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Android.Graphics.Rect previouslyFocusedRect)
        {
            if (gainFocus && SelectAllOnFocus)
            {
                SelectAll();
            }

            base.OnFocusChanged(gainFocus, direction, previouslyFocusedRect);
        }
    }
}
