// Stand-in for the Android host (Mono.Android): Android.App.DatePickerDialog. Its DatePicker holds the chosen date
// (the host sets it with DatePicker.UpdateDate); the positive button ("OK") raises DateSet with that date.
// Months are 0-based as on Android.
using System;
using Android.Content;
using Android.Runtime;
using Android.Widget;

namespace Android.App
{
    public partial class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context)
            : base(context)
        {
            Init(null, DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day);
        }

        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context)
        {
            Init(callBack, year, monthOfYear, dayOfMonth);
        }

        public DatePickerDialog(Context context, int theme, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
            : base(context, theme)
        {
            Init(callBack, year, monthOfYear, dayOfMonth);
        }

        /// <summary>
        /// This constructor skips Init, so DatePicker stays null and no OK/Cancel buttons or
        /// DateSet wiring exist, unlike Mono.Android, where the wrapped Java dialog supplies its
        /// own picker.
        /// </summary>
        protected DatePickerDialog(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public event EventHandler<DateSetEventArgs> DateSet;

        public DatePicker DatePicker { get; private set; }

        public virtual void UpdateDate(int year, int month, int dayOfMonth)
        {
            DatePicker.UpdateDate(year, month, dayOfMonth);
        }

        private void Init(EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth)
        {
            if (callBack != null)
            {
                DateSet += callBack;
            }

            DatePicker = new DatePicker(Context);
            DatePicker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(DatePicker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) =>
            {
                DateSet?.Invoke(this, new DateSetEventArgs(DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
            });
            SetButton((int)DialogButtonType.Negative, "Cancel", (s, e) => Cancel());
        }

        public partial class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(int year, int monthOfYear, int dayOfMonth)
            {
                Year = year;
                MonthOfYear = monthOfYear;
                DayOfMonth = dayOfMonth;
            }

            public int Year { get; }

            public int MonthOfYear { get; }

            public int DayOfMonth { get; }

            public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
        }
    }
}
