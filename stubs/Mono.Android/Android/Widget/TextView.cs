// Stand-in for the Android host (Mono.Android): Android.Widget.TextView: keeps its text, hint, colours, size,
// typeface and input settings; setting the text raises BeforeTextChanged, TextChanged and
// AfterTextChanged as on a device; OnEditorAction raises EditorAction.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
    public partial class TextView : View
    {
        private string text = string.Empty;
        private IOnEditorActionListener editorActionListener;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        // ---- text ----
        public virtual string Text
        {
            get => text;
            set => SetText(value);
        }

        public virtual Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(text);
            set => SetText(value?.ToString());
        }

        /// <summary>
        /// Android gives the live editable buffer, or null when the text is not editable; this stub
        /// returns a fresh copy each time, so changes to it never reach Text.
        /// </summary>
        public virtual IEditable EditableText => new SpannableStringBuilder(text);

        public virtual void SetText(string value)
        {
            value ??= string.Empty;
            string old = text;
            OnBeforeTextChanged(old, 0, old.Length, value.Length);
            text = value;
            SelectionStart = SelectionEnd = value.Length;
            OnTextChanged(value, 0, old.Length, value.Length);
            OnAfterTextChanged();
        }

        public virtual void SetText(int resid)
        {
            SetText(Android.Views.Menu.ResourceStringResolver(Context, resid));
        }

        public virtual void SetText(Java.Lang.ICharSequence value, BufferType type)
        {
            SetText(value?.ToString());
        }

        public virtual void Append(string value)
        {
            SetText(text + value);
        }

        public virtual int Length() => text.Length;

        protected virtual void OnBeforeTextChanged(string s, int start, int count, int after)
        {
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(s, start, count, after));
        }

        protected virtual void OnTextChanged(string s, int start, int lengthBefore, int lengthAfter)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(s, start, lengthBefore, lengthAfter));
        }

        protected virtual void OnAfterTextChanged()
        {
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(EditableText));
        }

        public virtual string Hint { get; set; }

        public virtual Java.Lang.ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public virtual void SetHint(int resid)
        {
            Hint = Android.Views.Menu.ResourceStringResolver(Context, resid);
        }

        /// <summary>The error shown on the field (null when none).</summary>
        public virtual string Error { get; set; }

        /// <summary>
        /// The icon is ignored here, unlike Android, which shows it beside the error message.
        /// </summary>
        public virtual void SetError(string error, Drawable icon)
        {
            Error = error;
        }

        public virtual int SelectionStart { get; protected set; }

        public virtual int SelectionEnd { get; protected set; }

        // ---- appearance ----
        public virtual Color? TextColor { get; private set; }

        /// <summary>
        /// Until SetTextColor is called this stub gives a fixed default, where Android gives the
        /// current colour from the theme or style.
        /// </summary>
        public virtual int CurrentTextColor => TextColor?.ToArgb() ?? unchecked((int)0xDE000000);

        public virtual void SetTextColor(Color color)
        {
            TextColor = color;
        }

        public virtual Color? HintTextColor { get; private set; }

        public virtual void SetHintTextColor(Color color)
        {
            HintTextColor = color;
        }

        /// <summary>Text size in the unit it was set (see TextSizeUnit); default 14sp.</summary>
        public virtual float TextSize { get; set; } = 14f;

        public virtual ComplexUnitType TextSizeUnit { get; private set; } = ComplexUnitType.Sp;

        /// <summary>
        /// Android's TextSize getter gives pixels whatever unit was used; this stub keeps size and
        /// unit as given, and the TextSize setter keeps the last unit where Android takes sp.
        /// </summary>
        public virtual void SetTextSize(ComplexUnitType unit, float size)
        {
            TextSizeUnit = unit;
            TextSize = size;
        }

        public virtual Typeface Typeface { get; set; }

        public virtual TypefaceStyle TypefaceStyle { get; private set; }

        /// <summary>
        /// Android derives a styled typeface from tf and style; this stub just stores both
        /// unchanged.
        /// </summary>
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public virtual void SetTypeface(Typeface tf)
        {
            Typeface = tf;
            TypefaceStyle = tf?.Style ?? TypefaceStyle.Normal;
        }

        public virtual GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public virtual TextUtils.TruncateAt Ellipsize { get; set; }

        public virtual int MaxLines { get; set; } = int.MaxValue;

        public virtual int MinLines { get; set; }

        public virtual int Lines { get; private set; }

        public virtual bool IsSingleLine { get; private set; }

        public virtual void SetLines(int lines)
        {
            Lines = lines;
            MaxLines = lines;
            MinLines = lines;
        }

        public virtual void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public virtual void SetMinLines(int minLines)
        {
            MinLines = minLines;
        }

        public virtual void SetSingleLine(bool singleLine)
        {
            IsSingleLine = singleLine;
            // Turning single line off leaves MaxLines at 1 here, where Android sets it back to
            // unlimited; Android also changes the input type, which this stub does not.
            if (singleLine)
            {
                MaxLines = 1;
            }
        }

        public virtual void SetSingleLine()
        {
            SetSingleLine(true);
        }

        public virtual bool AllCaps { get; private set; }

        public virtual void SetAllCaps(bool allCaps)
        {
            AllCaps = allCaps;
        }

        public virtual Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        public virtual void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            CompoundDrawables = new[] { left, top, right, bottom };
        }

        public virtual void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            CompoundDrawables = new Drawable[] { Res(left), Res(top), Res(right), Res(bottom) };
        }

        public virtual void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            SetCompoundDrawablesWithIntrinsicBounds(left, top, right, bottom);
        }

        private static Drawable Res(int id) => id == 0 ? null : new ResourceDrawable(id);

        // ---- input ----
        public virtual InputTypes InputType { get; set; } = InputTypes.Null;

        public virtual void SetRawInputType(InputTypes type)
        {
            InputType = type;
        }

        public virtual ImeAction ImeOptions { get; set; } = ImeAction.Unspecified;

        public virtual string ImeActionLabel { get; private set; }

        public virtual int ImeActionId { get; private set; }

        public virtual void SetImeActionLabel(string label, ImeAction actionId)
        {
            ImeActionLabel = label;
            ImeActionId = (int)actionId;
        }

        public virtual bool SelectAllOnFocus { get; private set; }

        public virtual void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
            SelectAllOnFocus = selectAllOnFocus;
        }

        public virtual bool TextIsSelectable { get; set; }

        public virtual void SetOnEditorActionListener(IOnEditorActionListener l)
        {
            editorActionListener = l;
        }

        /// <summary>The keyboard's action key (Done, Search, ...) was pressed: runs the listener,
        /// then the EditorAction event. Returns whether it was handled.</summary>
        public virtual bool OnEditorAction(ImeAction actionCode)
        {
            // When neither the listener nor the event handles the action, Android moves focus for
            // Next or closes the keyboard for Done; this stub only returns false.
            if (editorActionListener != null && editorActionListener.OnEditorAction(this, actionCode, null))
            {
                return true;
            }

            if (EditorAction != null)
            {
                var args = new EditorActionEventArgs(true, actionCode, null);
                EditorAction(this, args);
                return args.Handled;
            }

            return false;
        }

        /// <summary>Auto-size settings (TextViewCompat), null when off.</summary>
        public virtual AutoSizeConfiguration AutoSize { get; set; }

        /// <summary>The text appearance style resource last applied (0 when none).</summary>
        public virtual int TextAppearance { get; set; }

        public override string ToString() => base.ToString() + " \"" + text + "\"";

        /// <summary>Auto-size settings: min/max text size, step, unit (ComplexUnitType as int).</summary>
        public sealed class AutoSizeConfiguration
        {
            public AutoSizeConfiguration(int minTextSize, int maxTextSize, int stepGranularity, int unit)
            {
                MinTextSize = minTextSize;
                MaxTextSize = maxTextSize;
                StepGranularity = stepGranularity;
                Unit = unit;
            }

            public int MinTextSize { get; }
            public int MaxTextSize { get; }
            public int StepGranularity { get; }
            public int Unit { get; }
        }

        public interface IOnEditorActionListener
        {
            bool OnEditorAction(TextView v, ImeAction actionId, KeyEvent e);
        }

        public partial class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }
    }
}
