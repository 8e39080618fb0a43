// Stand-in for the Android host (Mono.Android): Android.Widget.RelativeLayout, a ViewGroup placing children relative
// to each other (rules kept as data).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class RelativeLayout : ViewGroup
    {
        public const int True = -1;

        public RelativeLayout(Context context) : base(context)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public RelativeLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected RelativeLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual GravityFlags Gravity { get; private set; } = GravityFlags.Top | GravityFlags.Start;

        public virtual void SetGravity(GravityFlags gravity)
        {
            // Stored as given; Android adds Start or Top when the horizontal or vertical part is
            // missing.
            Gravity = gravity;
        }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
        }

        public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet attrs)
        {
            return new LayoutParams(Context, attrs);
        }

        public new partial class LayoutParams : ViewGroup.MarginLayoutParams
        {
            private readonly int[] rules = new int[22];

            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
                if (source is LayoutParams r)
                {
                    Array.Copy(r.rules, rules, rules.Length);
                }
            }

            /// <summary>
            /// No rules are read from attrs here, so all stay 0; Android fills them from the layout
            /// attributes.
            /// </summary>
            public LayoutParams(Context c, IAttributeSet attrs) : base(c, attrs)
            {
            }

            protected LayoutParams(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual bool AlignWithParent { get; set; }

            public virtual void AddRule(LayoutRules verb)
            {
                AddRule(verb, True);
            }

            public virtual void AddRule(LayoutRules verb, int subject)
            {
                rules[(int)verb] = subject;
            }

            public virtual void RemoveRule(LayoutRules verb)
            {
                rules[(int)verb] = 0;
            }

            public virtual int GetRule(LayoutRules verb) => rules[(int)verb];

            /// <summary>
            /// Returns a copy in this stub; Android returns the params' own array.
            /// </summary>
            public virtual int[] GetRules() => (int[])rules.Clone();
        }
    }
}
