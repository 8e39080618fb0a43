/*
 * Turns a horizontal scroll view into a pager that comes to rest on whole property panels. OnTouch
 * first caches the panel width, then hands each event to a GestureDetector whose OnFling moves one
 * panel left or right. If no fling was taken, lifting or cancelling the touch snaps to the nearest
 * panel. _activeProperty is shared by both paths, so a fling continues from the panel the last
 * snap chose.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Object = Java.Lang.Object;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public sealed class ObservationHorizontalScrollView : HorizontalScrollView, View.IOnTouchListener, GestureDetector.IOnGestureListener
    {
        private const int SwipeMinDistance = 5;
        private const int SwipeThresholdVelocity = 300;
        private readonly GestureDetector _gestureDetector;
        /// <summary>
        /// Index of the panel being shown; OnFling clamps it to 0.._propertyCount - 1, while the
        /// snap path sets it from ScrollX.
        /// </summary>
        private int _activeProperty;
        private readonly int _propertyCount;
        private int _propertyViewWidth;
        private int _scrollViewWidth;

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public ObservationHorizontalScrollView(Context context, int propertyCount)
            : base(context)
        {
            _gestureDetector = new GestureDetector(this);
            SetOnTouchListener(this);
            _propertyCount = propertyCount;
        }

        public bool OnTouch(View v, MotionEvent e)
        {

            // Determine the property view width
            if (_propertyViewWidth == 0)
            {
                // Worked example: at density 2.0 this gives (int)(560 + 0.5) = 560 pixels per
                // panel.
                _propertyViewWidth = (int)((280 * v.Context.Resources.DisplayMetrics.Density) + 0.5f); // Convert to DP and round up/down
            }

            // Determine the scroll view width
            if (_scrollViewWidth == 0)
            {
                View childView = v.FindViewWithTag("observationScrollView");
                _scrollViewWidth = childView.Width;
            }

            if (_gestureDetector.OnTouchEvent(e))
            {
                return true;
            }

            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                // Rounds to the nearest panel: with 560-pixel panels, ScrollX 800 gives (800 +
                // 280) / 560 = 1 and scrolls to 560, while ScrollX 900 gives 2 and scrolls to
                // 1120.
                _activeProperty = (ScrollX + (_propertyViewWidth / 2)) / _propertyViewWidth;

                int scrollTo = _activeProperty * _propertyViewWidth;
                SmoothScrollTo(scrollTo, 0);
                return true;
            }
            // Returning false lets the base HorizontalScrollView handle down and move events
            // itself, so ordinary dragging still works.
            return false;
        }

        public bool OnDown(MotionEvent e) { return false; }

        public bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            try
            {

                // A negative velocityX is a leftward swipe, which advances to the next panel; a
                // swipe at or below 300 in either direction returns false and falls through to the
                // snap on release.
                if (velocityX < 0 && Math.Abs(velocityX) > SwipeThresholdVelocity)
                {
                    _activeProperty = _activeProperty < (_propertyCount - 1) ? _activeProperty + 1 : _propertyCount - 1;
                    SmoothScrollTo(_activeProperty * _propertyViewWidth, 0);
                    return true;
                }
                else if (velocityX > 0 && Math.Abs(velocityX) > SwipeThresholdVelocity)
                {
                    _activeProperty = _activeProperty > 0 ? _activeProperty - 1 : 0;
                    SmoothScrollTo(_activeProperty * _propertyViewWidth, 0);
                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error(m => m("Fling", "There was an error processing the Fling event:" + e.Message));
            }
            return false;
        }

        public void OnLongPress(MotionEvent e) { }
        public bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) { return false; }
        public void OnShowPress(MotionEvent e) { }
        public bool OnSingleTapUp(MotionEvent e) { return false; }
    }
}
