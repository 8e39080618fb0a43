// Stand-in for the Android host (Mono.Android): Android.Widget.DatePicker: keeps the chosen date and its limits
// (MaxDate/MinDate in milliseconds since 1970 UTC, as Android).
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public partial class DatePicker : FrameLayout
    {
        private DateTime date = DateTime.Today;

        public DatePicker(Context context) : base(context)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public DatePicker(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected DatePicker(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<DateChangedEventArgs> DateChanged;

        /// <summary>
        /// These limits default to the full long range here. Android's DatePicker defaults to the
        /// years 1900 through 2100. Setting MaxDate or MinDate here also leaves a date outside the
        /// new range unchanged, while Android moves the current date inside it.
        /// </summary>
        public virtual long MaxDate { get; set; } = long.MaxValue;

        public virtual long MinDate { get; set; } = long.MinValue;

        public virtual int Year => date.Year;

        /// <summary>Month 0..11, as Android.</summary>
        public virtual int Month => date.Month - 1;

        public virtual int DayOfMonth => date.Day;

        /// <summary>The chosen date (local).</summary>
        public virtual DateTime DateTime => date;

        public virtual void Init(int year, int monthOfYear, int dayOfMonth, IOnDateChangedListener onDateChangedListener)
        {
            Listener = onDateChangedListener;
            date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        }

        public IOnDateChangedListener Listener { get; private set; }

        public virtual void UpdateDate(int year, int month, int dayOfMonth)
        {
            var d = new DateTime(year, month + 1, dayOfMonth);
            long ms = new DateTimeOffset(d).ToUnixTimeMilliseconds();
            if (ms > MaxDate)
            {
                d = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
            }
            else if (ms < MinDate && MinDate != long.MinValue)
            {
                d = DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
            }

            if (d == date)
            {
                return;
            }

            date = d;
            Listener?.OnDateChanged(this, Year, Month, DayOfMonth);
            DateChanged?.Invoke(this, new DateChangedEventArgs(Year, Month, DayOfMonth));
        }

        public interface IOnDateChangedListener
        {
            void OnDateChanged(DatePicker view, int year, int monthOfYear, int dayOfMonth);
        }

        public partial class DateChangedEventArgs : EventArgs
        {
            public DateChangedEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }
            public int MonthOfYear { get; }
            public int DayOfMonth { get; }
        }
    }
}
