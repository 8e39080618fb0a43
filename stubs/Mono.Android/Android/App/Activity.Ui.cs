// Stand-in for the Android host (Mono.Android): Android.App.Activity, the members the UI library (002) uses:
// the lifecycle (protected virtual On* methods, run by the host through the public Perform* methods), the intent
// and result, the content view and window, options menu, starting activities and action modes.
// Starting/finishing activities, content changes and main-thread work go through Application.Host.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public partial class Activity
    {
        private Window window;
        private FrameLayout contentParent;
        private Intent intent;
        private string title;

        /// <summary>Where the activity is in its lifecycle (kept by the Perform* methods).</summary>
        public enum LifecycleState
        {
            Initialized,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed
        }

        public LifecycleState State { get; private set; } = LifecycleState.Initialized;

        public bool IsDestroyed => State == LifecycleState.Destroyed;

        /// <summary>The intent that started the activity (set by the host; SetIntent/Intent = replaces it).</summary>
        public virtual Intent Intent
        {
            get { return intent; }
            set { intent = value; }
        }

        public void SetIntent(Intent newIntent)
        {
            Intent = newIntent;
        }

        /// <summary>The result code given with SetResult (Canceled until set).</summary>
        public Result ResultCode { get; private set; } = Result.Canceled;

        /// <summary>The result data given with SetResult, or null.</summary>
        public Intent ResultData { get; private set; }

        /// <summary>The request code the activity was started with by its caller (-1 for StartActivity).</summary>
        public int StartRequestCode { get; set; } = -1;

        /// <summary>The activity that started this one (set by the host), or null.</summary>
        public Activity CallingActivity { get; set; }

        public bool FinishOnTouchOutside { get; private set; } = true;

        public Application Application => Android.App.Application.Context as Application;

        public virtual string Title
        {
            get { return title; }
            set
            {
                title = value;
                OnTitleChanged(value, 0);
            }
        }

        public virtual void SetTitle(int titleId)
        {
            Title = Resources.GetString(titleId);
        }

        /// <summary>
        /// The content frame itself is the decor view here. Android's decor view is a separate root
        /// that holds the content frame along with title and action bar layers.
        /// </summary>
        public virtual Window Window
        {
            get
            {
                if (window == null)
                {
                    window = new Window(this);
                    contentParent = new FrameLayout(this) { Id = Android.Resource.Id.Content };
                    window.DecorView = contentParent;
                }

                return window;
            }
        }

        /// <summary>The frame (android.R.id.content) that holds the content view.</summary>
        public ViewGroup ContentParent
        {
            get
            {
                var w = Window;
                return contentParent;
            }
        }

        /// <summary>The view set with SetContentView, or null.</summary>
        public View ContentView => ContentParent.ChildCount > 0 ? ContentParent.GetChildAt(0) : null;

        public virtual IWindowManager WindowManager => Window.WindowManager;

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public virtual View CurrentFocus => Window.CurrentFocus;

        public virtual void SetContentView(int layoutResID)
        {
            ContentParent.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, ContentParent, true);
            OnContentChanged();
            Android.App.Application.Host.ContentViewChanged(this);
        }

        /// <summary>
        /// A view that already has a parent is first detached here. Android's ViewGroup.addView
        /// throws IllegalStateException for a child that still has a parent.
        /// </summary>
        public virtual void SetContentView(View view)
        {
            ContentParent.RemoveAllViews();
            if (view != null)
            {
                if (view.Parent is ViewGroup oldParent)
                {
                    oldParent.RemoveView(view);
                }

                ContentParent.AddView(view);
            }

            OnContentChanged();
            Android.App.Application.Host.ContentViewChanged(this);
        }

        public virtual void SetContentView(View view, ViewGroup.LayoutParams @params)
        {
            if (view != null)
            {
                view.LayoutParameters = @params;
            }

            SetContentView(view);
        }

        /// <summary>
        /// This stub does not call OnContentChanged. Android's window calls it after adding the
        /// view.
        /// </summary>
        public virtual void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            if (view != null)
            {
                view.LayoutParameters = @params;
                ContentParent.AddView(view);
            }

            Android.App.Application.Host.ContentViewChanged(this);
        }

        public virtual View FindViewById(int id)
        {
            return Window.DecorView?.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView?.FindViewById<T>(id);
        }

        public virtual void SetResult(Result resultCode)
        {
            ResultCode = resultCode;
            ResultData = null;
        }

        public virtual void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode, Bundle options)
        {
            Android.App.Application.Host.StartActivity(this, intent, requestCode, options);
        }

        public virtual void StartActivityForResult(Type activityType, int requestCode)
        {
            StartActivityForResult(new Intent(this, activityType), requestCode);
        }

        public virtual bool NavigateUpTo(Intent upIntent)
        {
            return Android.App.Application.Host.NavigateUpTo(this, upIntent);
        }

        /// <summary>
        /// Only this activity finishes here. Android also finishes the activities below it in the
        /// current task that share its affinity.
        /// </summary>
        public virtual void FinishAffinity()
        {
            Finish();
        }

        public void RunOnUiThread(Action action)
        {
            Android.App.Application.RunOnMainThread(action);
        }

        public void RunOnUiThread(Java.Lang.IRunnable action)
        {
            if (action != null)
            {
                Android.App.Application.RunOnMainThread(action.Run);
            }
        }

        public virtual ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            return ActionMode.Start(this, callback);
        }

        public virtual void InvalidateOptionsMenu()
        {
            Android.App.Application.Host.InvalidateOptionsMenu(this);
        }

        public virtual void SetFinishOnTouchOutside(bool finish)
        {
            FinishOnTouchOutside = finish;
        }

        /// <summary>
        /// The animations are ignored here. Android applies them to the next activity transition.
        /// </summary>
        public virtual void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        /// <summary>
        /// This does nothing here and returns no value. Android moves the activity's task to the
        /// back and returns whether it did so.
        /// </summary>
        public virtual void MoveTaskToBack(bool nonRoot)
        {
        }

        // ---- lifecycle (overridden by the app; called by the host through Perform*) ----

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnTitleChanged(string title, int color)
        {
        }

        public virtual void OnContentChanged()
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnPrepareOptionsMenu(IMenu menu)
        {
            return true;
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnWindowFocusChanged(bool hasFocus)
        {
        }

        public virtual void OnWindowAttributesChanged(WindowManagerLayoutParams @params)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnTrimMemory(TrimMemory level)
        {
        }

        public virtual void OnUserInteraction()
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        /// <summary>
        /// OnBackPressed runs on key down here. Android's Activity only starts tracking the back
        /// key on key down and calls OnBackPressed on the matching key up.
        /// </summary>
        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }

            return false;
        }

        // ---- for the host: run the lifecycle as the system does ----

        /// <summary>OnCreate, then (for the host) the state is Created.</summary>
        public virtual void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            State = LifecycleState.Created;
        }

        /// <summary>OnStart (OnRestart first when coming back from stopped), then OnPostCreate on the first start.</summary>
        public virtual void PerformStart()
        {
            // OnPostCreate always receives null here. Android passes it the same saved-state
            // bundle that OnCreate got.
            var first = State == LifecycleState.Created;
            if (State == LifecycleState.Stopped)
            {
                OnRestart();
            }

            OnStart();
            State = LifecycleState.Started;
            if (first)
            {
                OnPostCreate(null);
            }
        }

        /// <summary>OnResume, then OnPostResume (where fragment activities resume their fragments).</summary>
        public virtual void PerformResume()
        {
            OnResume();
            State = LifecycleState.Resumed;
            OnPostResume();
        }

        public virtual void PerformPause()
        {
            OnPause();
            State = LifecycleState.Paused;
        }

        public virtual void PerformStop()
        {
            OnStop();
            State = LifecycleState.Stopped;
        }

        public virtual void PerformDestroy()
        {
            OnDestroy();
            State = LifecycleState.Destroyed;
        }

        public virtual void PerformNewIntent(Intent newIntent)
        {
            OnNewIntent(newIntent);
        }

        public virtual void PerformActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        public virtual void PerformSaveInstanceState(Bundle outState)
        {
            OnSaveInstanceState(outState);
        }

        public virtual void PerformRestoreInstanceState(Bundle savedInstanceState)
        {
            OnRestoreInstanceState(savedInstanceState);
        }

        /// <summary>Creates the options menu into the given menu: OnCreateOptionsMenu, then OnPrepareOptionsMenu;
        /// false when the activity does not want a menu.</summary>
        public virtual bool PerformCreateOptionsMenu(IMenu menu)
        {
            var show = OnCreateOptionsMenu(menu);
            return OnPrepareOptionsMenu(menu) && show;
        }

        /// <summary>A menu item (or the action bar's home button, android.R.id.home) is selected.</summary>
        public virtual bool PerformOptionsItemSelected(IMenuItem item)
        {
            return OnOptionsItemSelected(item);
        }

        /// <summary>The back key.</summary>
        public virtual void PerformBackPressed()
        {
            OnBackPressed();
        }

        public virtual void PerformConfigurationChanged(Configuration newConfig)
        {
            OnConfigurationChanged(newConfig);
        }

        public virtual void PerformWindowFocusChanged(bool hasFocus)
        {
            OnWindowFocusChanged(hasFocus);
        }
    }
}
