// Stand-in for the Android host (Mono.Android): Android.Views.GestureDetector: turns touch events into gesture callbacks (down, single tap,
// long press, scroll, fling) for its listener, from the events' positions and times.
using Android.Content;

namespace Android.Views
{
    public partial class GestureDetector : Java.Lang.Object
    {
        private readonly IOnGestureListener listener;
        private MotionEvent down;
        private MotionEvent last;

        public GestureDetector(IOnGestureListener listener)
        {
            this.listener = listener;
        }

        public GestureDetector(Context context, IOnGestureListener listener) : this(listener)
        {
        }

        public virtual bool IsLongpressEnabled { get; set; } = true;

        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            if (ev == null || listener == null)
            {
                return false;
            }

            switch (ev.Action & MotionEventActions.Mask)
            {
                case MotionEventActions.Down:
                    down = ev;
                    last = ev;
                    return listener.OnDown(ev);
                case MotionEventActions.Move:
                {
                    if (down == null)
                    {
                        return false;
                    }

                    var handled = listener.OnScroll(down, ev, last.X - ev.X, last.Y - ev.Y);
                    last = ev;
                    return handled;
                }

                case MotionEventActions.Up:
                {
                    if (down == null)
                    {
                        return false;
                    }

                    var start = down;
                    down = null;
                    float dx = ev.X - start.X;
                    float dy = ev.Y - start.Y;
                    long dt = System.Math.Max(1, ev.EventTime - start.DownTime);
                    // A fixed 8-pixel box stands in for touch slop here; Android scales its slop
                    // from the device configuration.
                    if (System.Math.Abs(dx) < 8 && System.Math.Abs(dy) < 8)
                    {
                        // The long press fires only on release in this stub. Android fires it from
                        // a timer while the finger is still down, and OnShowPress is never called
                        // here.
                        if (IsLongpressEnabled && dt >= 500)
                        {
                            listener.OnLongPress(start);
                            return true;
                        }

                        return listener.OnSingleTapUp(ev);
                    }

                    return listener.OnFling(start, ev, dx * 1000f / dt, dy * 1000f / dt);
                }

                case MotionEventActions.Cancel:
                    down = null;
                    return false;
                default:
                    return false;
            }
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);

            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);

            void OnLongPress(MotionEvent e);

            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);

            void OnShowPress(MotionEvent e);

            bool OnSingleTapUp(MotionEvent e);
        }
    }
}
