// Stand-in for the Android host (Mono.Android): Android.Views.MotionEvent, a touch event (action and position).
namespace Android.Views
{
    public sealed partial class MotionEvent : Java.Lang.Object
    {
        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            RawX = X = x;
            RawY = Y = y;
        }

        /// <summary>
        /// The meta state argument is ignored in this stub, while Android stores it in the event.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public static MotionEvent Obtain(long downTime, long eventTime, int action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, (MotionEventActions)action, x, y);
        }

        public MotionEventActions Action { get; set; }
        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
        public long DownTime { get; }
        public long EventTime { get; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public float RawX { get; private set; }
        public float RawY { get; private set; }
        /// <summary>
        /// This stub has only one pointer, so GetX and GetY ignore the index, whereas Android reads
        /// the given pointer.
        /// </summary>
        public int PointerCount => 1;

        public float GetX(int pointerIndex) => X;
        public float GetY(int pointerIndex) => Y;

        public void SetLocation(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void Recycle()
        {
        }
    }

    [System.Flags]
    public enum MetaKeyStates
    {
        None = 0,
        ShiftOn = 1,
        AltOn = 2,
        CtrlOn = 4096,
    }
}
