// Stand-in for the Android host (Mono.Android): Android.Animation.ValueAnimator: moves a value through its
// keyframes over Duration. There are no display frames: Start() raises AnimationStart and an
// Update with the first value, then (posted after Duration with View.PostHandler) an Update with
// the last value and AnimationEnd.
using System;

namespace Android.Animation
{
    public partial class ValueAnimator : Animator
    {
        public const int Infinite = -1;
        public const int Restart = 1;
        public const int Reverse = 2;

        private float[] values = new float[] { 0f, 1f };
        private bool isInt;
        private int run;

        public ValueAnimator()
        {
        }

        public event EventHandler<AnimatorUpdateEventArgs> Update;

        public static ValueAnimator OfFloat(params float[] values)
        {
            var a = new ValueAnimator();
            a.SetFloatValues(values);
            return a;
        }

        public static ValueAnimator OfInt(params int[] values)
        {
            var a = new ValueAnimator();
            a.SetIntValues(values);
            return a;
        }

        public virtual void SetFloatValues(params float[] newValues)
        {
            values = newValues == null || newValues.Length == 0 ? new float[] { 0f } : (float[])newValues.Clone();
            isInt = false;
        }

        public virtual void SetIntValues(params int[] newValues)
        {
            values = newValues == null || newValues.Length == 0 ? new float[] { 0f } : Array.ConvertAll(newValues, v => (float)v);
            isInt = true;
        }

        public virtual ValueAnimator SetDuration(long duration)
        {
            if (duration < 0)
            {
                throw new ArgumentException("Animators cannot have negative duration: " + duration);
            }

            Duration = duration;
            return this;
        }

        /// <summary>
        /// RepeatCount and RepeatMode are only stored here and never read, so no repeat ever runs
        /// and AnimationRepeat is never raised, unlike Android's ValueAnimator, which replays the
        /// animation.
        /// </summary>
        public virtual int RepeatCount { get; set; }

        public virtual int RepeatMode { get; set; } = Restart;

        public virtual float AnimatedFraction { get; private set; }

        /// <summary>The current value, boxed as java.lang.Integer (OfInt) or java.lang.Float (OfFloat): cast with (int)/(float).</summary>
        public virtual Java.Lang.Object AnimatedValue
        {
            get
            {
                float v = ValueAt(AnimatedFraction);
                return new Java.Lang.Object.JavaValueBox(isInt ? (object)(int)Math.Round(v) : v);
            }
        }

        private float ValueAt(float fraction)
        {
            if (values.Length == 1)
            {
                return values[0];
            }

            float pos = fraction * (values.Length - 1);
            int i = Math.Min((int)Math.Floor(pos), values.Length - 2);
            float local = pos - i;
            float v = values[i] + (values[i + 1] - values[i]) * local;
            return isInt ? (float)Math.Round(v) : v;
        }

        /// <summary>
        /// No display frames run here: Update fires once at fraction 0 and once at fraction 1, the
        /// second posted after StartDelay plus Duration through View.PostHandler. Android's
        /// ValueAnimator instead updates on every frame in between.
        /// </summary>
        public override void Start()
        {
            int myRun = ++run;
            IsStarted = true;
            IsRunning = true;
            AnimatedFraction = 0f;
            RaiseStart();
            RaiseUpdate();
            Android.Views.View.PostHandler(() =>
            {
                if (myRun != run || !IsRunning)
                {
                    return;
                }

                Finish();
            }, StartDelay + Duration);
        }

        private void Finish()
        {
            AnimatedFraction = 1f;
            RaiseUpdate();
            IsRunning = false;
            IsStarted = false;
            RaiseEnd();
        }

        public override void Cancel()
        {
            if (!IsRunning)
            {
                return;
            }

            run++;
            IsRunning = false;
            IsStarted = false;
            RaiseCancel();
            RaiseEnd();
        }

        /// <summary>
        /// When the animator is not running, End does nothing here. Android's ValueAnimator.end
        /// instead starts it, jumps to the final value and calls the start and end listeners.
        /// </summary>
        public override void End()
        {
            if (!IsRunning)
            {
                return;
            }

            run++;
            Finish();
        }

        private void RaiseUpdate()
        {
            Update?.Invoke(this, new AnimatorUpdateEventArgs(this));
        }

        public partial class AnimatorUpdateEventArgs : EventArgs
        {
            public AnimatorUpdateEventArgs(ValueAnimator animation)
            {
                Animation = animation;
            }

            public ValueAnimator Animation { get; }
        }
    }
}
