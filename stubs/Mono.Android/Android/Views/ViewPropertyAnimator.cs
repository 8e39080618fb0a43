// Stand-in for the Android host (Mono.Android): Android.Views.ViewPropertyAnimator: applies the end values at once (no animation frames).
using System;

namespace Android.Views
{
    public partial class ViewPropertyAnimator : Java.Lang.Object
    {
        private readonly View view;
        private Action endAction;

        internal ViewPropertyAnimator(View view)
        {
            this.view = view;
        }

        /// <summary>
        /// Each value is set on the view at once, and duration and delay are ignored; Android
        /// animates toward it over time.
        /// </summary>
        public virtual ViewPropertyAnimator Alpha(float value) { view.Alpha = value; return this; }
        public virtual ViewPropertyAnimator TranslationX(float value) { view.TranslationX = value; return this; }
        public virtual ViewPropertyAnimator TranslationY(float value) { view.TranslationY = value; return this; }
        public virtual ViewPropertyAnimator ScaleX(float value) { view.ScaleX = value; return this; }
        public virtual ViewPropertyAnimator ScaleY(float value) { view.ScaleY = value; return this; }
        public virtual ViewPropertyAnimator Rotation(float value) { view.Rotation = value; return this; }
        public virtual ViewPropertyAnimator SetDuration(long duration) => this;
        public virtual ViewPropertyAnimator SetStartDelay(long delay) => this;
        public virtual ViewPropertyAnimator WithEndAction(Action action) { endAction = action; return this; }

        public virtual void Start()
        {
            var a = endAction;
            endAction = null;
            if (a != null)
            {
                View.PostHandler(a, 0);
            }
        }

        public virtual void Cancel()
        {
            endAction = null;
        }
    }
}
