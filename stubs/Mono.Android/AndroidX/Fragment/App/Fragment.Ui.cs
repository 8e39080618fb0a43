// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.Fragment, the members the UI library (002) uses:
// arguments, view, managers, options menu, and the lifecycle (public virtual On* methods) that FragmentManager runs.
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class Fragment
    {
        private FragmentManager childFragmentManager;

        /// <summary>Lifecycle state (FragmentManager's levels: 0 initializing ... 5 resumed).</summary>
        internal int State { get; set; }

        internal bool Removing { get; set; }

        internal bool DetachedFlag { get; set; }

        internal bool HiddenFlag { get; set; }

        internal bool InLayout { get; set; }

        public virtual Bundle Arguments { get; set; }

        /// <summary>The child manager if it was ever asked for (FragmentManager moves it with this fragment).</summary>
        internal FragmentManager ChildManagerIfCreated => childFragmentManager;

        /// <summary>The container view given directly (pager adapters), used before a lookup by Id.</summary>
        internal ViewGroup ContainerView { get; set; }

        /// <summary>Whether FragmentManager puts the view into the container (not for dialogs).</summary>
        internal virtual bool PlacesViewInContainer => true;

        public FragmentManager ChildFragmentManager
        {
            // This stub makes the manager on first use even before attach, whereas AndroidX throws
            // IllegalStateException when the fragment has no host yet.
            get { return childFragmentManager ?? (childFragmentManager = new FragmentManager(Activity, this)); }
        }

        /// <summary>The manager the fragment is added to (null while not added).</summary>
        public FragmentManager FragmentManager { get; internal set; }

        /// <summary>
        /// This gives null when the fragment is not added, whereas AndroidX's
        /// getParentFragmentManager throws IllegalStateException.
        /// </summary>
        public FragmentManager ParentFragmentManager => FragmentManager;

        public Fragment ParentFragment { get; internal set; }

        public View View { get; internal set; }

        public string Tag { get; internal set; }

        /// <summary>The container view id the fragment was added to (0 for none).</summary>
        public int Id { get; internal set; }

        public virtual bool HasOptionsMenu { get; set; }

        public virtual bool RetainInstance { get; set; }

        public virtual bool UserVisibleHint { get; set; } = true;

        public bool IsAdded => Activity != null && FragmentManager != null && !Removing;

        public bool IsDetached => DetachedFlag;

        public bool IsHidden => HiddenFlag;

        public bool IsRemoving => Removing;

        public bool IsResumed => State >= FragmentManager.StateResumed;

        /// <summary>
        /// This leaves out AndroidX's further checks that the view is attached to a window and is
        /// itself visible.
        /// </summary>
        public bool IsVisible => IsAdded && !IsHidden && View != null;

        public bool IsInLayout => InLayout;

        public Resources Resources => RequireContext().Resources;

        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(Context);

        public FragmentActivity RequireActivity()
        {
            return Activity ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to an activity.");
        }

        public Context RequireContext()
        {
            return Context ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " not attached to a context.");
        }

        public View RequireView()
        {
            return View ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " did not return a View from OnCreateView.");
        }

        public Bundle RequireArguments()
        {
            return Arguments ?? throw new Java.Lang.IllegalStateException("Fragment " + this + " does not have any arguments.");
        }

        public string GetString(int resId)
        {
            return Resources.GetString(resId);
        }

        public void SetHasOptionsMenu(bool hasMenu)
        {
            // This only records the flag, whereas AndroidX also asks the host to invalidate the
            // options menu when the value changes while the fragment is added and not hidden.
            HasOptionsMenu = hasMenu;
        }

        public virtual void StartActivity(Intent intent)
        {
            RequireActivity().StartActivity(intent);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            RequireActivity().StartActivityFromFragment(this, intent, requestCode);
        }

        // ---- lifecycle ----

        public virtual void OnAttach(Context context)
        {
        }

        public virtual void OnAttach(Activity activity)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewCreated(View view, Bundle savedInstanceState)
        {
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnViewStateRestored(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnDetach()
        {
        }

        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual void OnLowMemory()
        {
        }

        public virtual void OnHiddenChanged(bool hidden)
        {
        }

        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
        }

        public virtual void OnPrepareOptionsMenu(IMenu menu)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        public virtual void OnDestroyOptionsMenu()
        {
        }

        // ---- steps FragmentManager runs (DialogFragment adds its dialog to them) ----

        internal virtual void PerformAttach(FragmentActivity activity)
        {
            // Both overloads run here whatever a subclass overrides, whereas in AndroidX
            // onAttach(Activity) is reached only through the base onAttach(Context).
            OnAttach((Context)activity);
            OnAttach((Activity)activity);
        }

        internal virtual void PerformCreate()
        {
            // Saved state is always null in this stub, so OnCreate never receives a restored
            // bundle, unlike AndroidX after recreation.
            OnCreate(null);
        }

        internal virtual void PerformCreateView(ViewGroup container)
        {
            var inflater = LayoutInflater.From(Activity);
            View = OnCreateView(inflater, container, null);
            if (View != null)
            {
                OnViewCreated(View, null);
            }
        }

        internal virtual void PerformActivityCreated()
        {
            OnActivityCreated(null);
            OnViewStateRestored(null);
        }

        internal virtual void PerformStart()
        {
            OnStart();
        }

        internal virtual void PerformResume()
        {
            OnResume();
        }

        internal virtual void PerformPause()
        {
            OnPause();
        }

        internal virtual void PerformStop()
        {
            OnStop();
        }

        internal virtual void PerformDestroyView()
        {
            OnDestroyView();
        }

        internal virtual void PerformDestroy()
        {
            OnDestroy();
        }

        internal virtual void PerformDetach()
        {
            OnDetach();
        }

        public override string ToString()
        {
            return GetType().Name + "{" + (Tag != null ? "tag=" + Tag + " " : string.Empty) + (Id != 0 ? "id=0x" + Id.ToString("x") : string.Empty) + "}";
        }
    }
}
