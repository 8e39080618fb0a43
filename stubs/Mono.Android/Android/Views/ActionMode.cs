// Stand-in for the Android host (Mono.Android): Android.Views.ActionMode, the contextual action bar. Start() creates
// one and runs its callback's OnCreateActionMode/OnPrepareActionMode; ClickItem() is the user's tap;
// Finish() runs OnDestroyActionMode.
using System;
using Android.Content;

namespace Android.Views
{
    public partial class ActionMode : Java.Lang.Object
    {
        public ActionMode(Context context, ICallback callback)
        {
            Context = context;
            Callback = callback;
            Menu = new Menu(context);
            MenuInflater = new MenuInflater(context);
        }

        /// <summary>Raised when any action mode starts (the host shows it).</summary>
        public static event EventHandler Started;

        /// <summary>Raised when an action mode finishes.</summary>
        public static event EventHandler Finished;

        /// <summary>Creates an action mode and runs the callback's create/prepare; null when the callback refuses.</summary>
        public static ActionMode Start(Context context, ICallback callback)
        {
            var mode = new ActionMode(context, callback);
            if (callback != null && !callback.OnCreateActionMode(mode, mode.Menu))
            {
                return null;
            }

            callback?.OnPrepareActionMode(mode, mode.Menu);
            Started?.Invoke(mode, EventArgs.Empty);
            return mode;
        }

        public Context Context { get; }

        public ICallback Callback { get; }

        public virtual IMenu Menu { get; }

        public virtual MenuInflater MenuInflater { get; }

        public virtual string Title { get; set; }

        public virtual string Subtitle { get; set; }

        public virtual View CustomView { get; set; }

        public virtual Java.Lang.Object Tag { get; set; }

        public bool IsFinished { get; private set; }

        public virtual void SetTitle(int resId)
        {
            Title = Android.Views.Menu.ResourceStringResolver(Context, resId);
        }

        public virtual void Invalidate()
        {
            if (!IsFinished)
            {
                Callback?.OnPrepareActionMode(this, Menu);
            }
        }

        /// <summary>A tap on one of the mode's menu items.</summary>
        public virtual bool ClickItem(IMenuItem item)
        {
            return !IsFinished && item != null && Callback != null && Callback.OnActionItemClicked(this, item);
        }

        public virtual void Finish()
        {
            if (IsFinished)
            {
                return;
            }

            IsFinished = true;
            Callback?.OnDestroyActionMode(this);
            Finished?.Invoke(this, EventArgs.Empty);
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
