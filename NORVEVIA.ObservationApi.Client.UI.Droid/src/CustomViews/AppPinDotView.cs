/*
 * Draws one PIN entry dot whose inner filled centre can be shown or hidden. Every constructor
 * inflates the dot layout into this frame and starts with the centre hidden, and SetDotFilled then
 * toggles it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class AppPinDotView : FrameLayout
    {
        private LinearLayout _innerFilledDot;

        public AppPinDotView(Context context) : base(context)
        {
            Initialize();
        }
        public AppPinDotView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public AppPinDotView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        private void Initialize()
        {
            Android.Views.View view = LayoutInflater.From(Context).Inflate(Resource.Layout.AppPinDotView, this, true);

            _innerFilledDot = view.FindViewById<LinearLayout>(Resource.Id.llDotCenter);
            _innerFilledDot.Visibility = ViewStates.Gone; //default is depleted from a filled state
        }

        public void SetDotFilled(bool filled)
        {
            // Gone rather than Invisible, so a hidden centre also takes no layout space.
            _innerFilledDot.Visibility = filled ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
