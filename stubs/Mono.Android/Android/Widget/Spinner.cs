// Stand-in for the Android host (Mono.Android): Android.Widget.Spinner (AbsSpinner): a drop-down choice; keeps the
// adapter and the selected position (SetSelection raises ItemSelected). It shows only the
// selected item, so it builds no row children.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract partial class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        public AbsSpinner(Context context) : base(context)
        {
        }

        public AbsSpinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public AbsSpinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected AbsSpinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override bool ShowsRows => false;

        protected override void OnAdapterChanged()
        {
            base.OnAdapterChanged();
            if (Count > 0 && SelectedItemPosition < 0)
            {
                // Android selects the first item when an adapter with items is set
                SetSelection(0);
            }
        }

        protected override void OnAdapterDataSetChanged(object sender, EventArgs e)
        {
            base.OnAdapterDataSetChanged(sender, e);
            if (SelectedItemPosition >= Count)
            {
                SetSelection(Count - 1);
            }
            else if (SelectedItemPosition < 0 && Count > 0)
            {
                SetSelection(0);
            }
        }

        public virtual void SetSelection(int position, bool animate)
        {
            SetSelection(position);
        }
    }

    public partial class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public Spinner(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual string Prompt { get; set; }

        public virtual int DropDownWidth { get; set; }

        /// <summary>Whether the drop-down is open (PerformClick opens it).</summary>
        public virtual bool IsDropDownShown { get; private set; }

        public override bool PerformClick()
        {
            IsDropDownShown = true;
            return base.PerformClick() || true;
        }

        /// <summary>Picks an item in the open drop-down.</summary>
        public virtual void PickItem(int position)
        {
            IsDropDownShown = false;
            SetSelection(position);
        }
    }
}
