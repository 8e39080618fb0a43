// Stand-in for the Android host (Mono.Android): Android.Animation.Animator, the base of animators (start/end events).
using System;
using System.Collections.Generic;

namespace Android.Animation
{
    public abstract partial class Animator : Java.Lang.Object
    {
        private readonly List<IAnimatorListener> listeners = new List<IAnimatorListener>();

        protected Animator()
        {
        }

        public event EventHandler AnimationStart;
        public event EventHandler AnimationEnd;
        public event EventHandler AnimationCancel;
        public event EventHandler AnimationRepeat;

        public virtual long Duration { get; set; } = 300;

        public virtual long StartDelay { get; set; }

        public virtual bool IsRunning { get; protected set; }

        public virtual bool IsStarted { get; protected set; }

        public virtual void AddListener(IAnimatorListener listener)
        {
            if (listener != null)
            {
                listeners.Add(listener);
            }
        }

        public virtual void RemoveListener(IAnimatorListener listener)
        {
            listeners.Remove(listener);
        }

        public virtual void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public abstract void Start();

        public virtual void Cancel()
        {
        }

        public virtual void End()
        {
        }

        protected void RaiseStart()
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationStart(this);
            }

            AnimationStart?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseEnd()
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationEnd(this);
            }

            AnimationEnd?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseCancel()
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationCancel(this);
            }

            AnimationCancel?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseRepeat()
        {
            foreach (var l in listeners.ToArray())
            {
                l.OnAnimationRepeat(this);
            }

            AnimationRepeat?.Invoke(this, EventArgs.Empty);
        }

        public interface IAnimatorListener
        {
            void OnAnimationCancel(Animator animation);

            void OnAnimationEnd(Animator animation);

            void OnAnimationRepeat(Animator animation);

            void OnAnimationStart(Animator animation);
        }
    }
}
