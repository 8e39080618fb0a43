using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// Pager of property fragments that remembers which field the user is typing in, so a scan
    /// can be written into it and the keyboard can be dropped when the page changes.
    /// </summary>
    public class ObservationViewPager : ViewPager
    {
        private View _focusedView;

        public ObservationViewPager(Context context) : base(context)
        {
        }

        public ObservationViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public PropertyViewPagerAdapter PropertyViewPagerAdapter => Adapter as PropertyViewPagerAdapter;

        /// <summary>
        /// Null when no field is focused or the focused view is not a text field.
        /// </summary>
        public EditText FocusedEditText => _focusedView as EditText;

        /// <summary>
        /// Called by the property fragments (through ObservationDetailsFragment) once a field of
        /// the child page has taken focus.
        /// </summary>
        public void RequestManualChildFocus(View child, View focused)
        {
            _focusedView = focused;
        }

        /// <summary>
        /// Hides the keyboard and clears the focus; returns false when no field was focused.
        /// </summary>
        public bool UnfocusFocusedView()
        {
            if (_focusedView == null)
            {
                return false;
            }

            var inputMethodManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(_focusedView.WindowToken, HideSoftInputFlags.None);
            _focusedView.ClearFocus();
            _focusedView = null;
            return true;
        }

        /// <summary>
        /// The page views are rebuilt after a saved state is restored, so the remembered field
        /// would point at a view that is no longer shown.
        /// </summary>
        public void SetSaveInstanceState()
        {
            _focusedView = null;
        }
    }
}
