// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.FragmentActivity, the members the UI library (002)
// uses: SupportFragmentManager, and the lifecycle of its fragments following the activity's (as AndroidX does in
// the base On* methods; the Perform* methods catch up when a subclass left out a base call), options menu and
// activity results routed to fragments (request codes of fragments carry the fragment's index in bits 16+).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentActivity
    {
        private FragmentManager supportFragmentManager;
        private readonly List<Fragment> fragmentsWaitingForResult = new List<Fragment>();

        public FragmentManager SupportFragmentManager
        {
            get { return supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this, null)); }
        }

        /// <summary>Fragment.StartActivityForResult: the request code carries the fragment's slot in bits 16+.</summary>
        public virtual void StartActivityFromFragment(Fragment fragment, Intent intent, int requestCode)
        {
            if (requestCode == -1)
            {
                StartActivityForResult(intent, -1);
                return;
            }

            if ((requestCode & unchecked((int)0xffff0000)) != 0)
            {
                throw new Java.Lang.IllegalArgumentException("Can only use lower 16 bits for requestCode");
            }

            var index = fragmentsWaitingForResult.IndexOf(fragment);
            if (index < 0)
            {
                fragmentsWaitingForResult.Add(fragment);
                index = fragmentsWaitingForResult.Count - 1;
            }

            StartActivityForResult(intent, ((index + 1) << 16) + (requestCode & 0xffff));
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SupportFragmentManager.DispatchState(FragmentManager.StateCreated);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.EnsureState(FragmentManager.StateViewCreated);
            SupportFragmentManager.DispatchState(FragmentManager.StateStarted);
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();
            OnResumeFragments();
        }

        /// <summary>The fragments are resumed here (called from OnPostResume).</summary>
        protected virtual void OnResumeFragments()
        {
            SupportFragmentManager.DispatchState(FragmentManager.StateResumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SupportFragmentManager.DispatchState(FragmentManager.StateStarted);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SupportFragmentManager.DispatchState(FragmentManager.StateViewCreated);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SupportFragmentManager.DispatchState(FragmentManager.StateInitializing);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            var index = (requestCode >> 16) & 0xffff;
            if (index != 0)
            {
                index--;
                var fragment = index < fragmentsWaitingForResult.Count ? fragmentsWaitingForResult[index] : null;
                fragment?.OnActivityResult(requestCode & 0xffff, (int)resultCode, data);
                return;
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.PopBackStackImmediate())
            {
                return;
            }

            base.OnBackPressed();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.DispatchConfigurationChanged(newConfig);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            SupportFragmentManager.DispatchLowMemory();
        }

        // ---- for the host ----

        public override void PerformCreate(Bundle savedInstanceState)
        {
            base.PerformCreate(savedInstanceState);
            SupportFragmentManager.EnsureState(FragmentManager.StateCreated);
        }

        public override void PerformStart()
        {
            base.PerformStart();
            SupportFragmentManager.EnsureState(FragmentManager.StateStarted);
        }

        public override void PerformResume()
        {
            base.PerformResume();
            SupportFragmentManager.EnsureState(FragmentManager.StateResumed);
        }

        public override bool PerformCreateOptionsMenu(IMenu menu)
        {
            var show = OnCreateOptionsMenu(menu);
            show |= SupportFragmentManager.DispatchCreateOptionsMenu(menu, MenuInflater);
            var prepared = OnPrepareOptionsMenu(menu);
            // The fragments' prepare result is dropped here, so only the activity's
            // OnPrepareOptionsMenu decides, whereas AndroidX ORs the fragments' result into it.
            SupportFragmentManager.DispatchPrepareOptionsMenu(menu);
            return show && prepared;
        }

        public override bool PerformOptionsItemSelected(IMenuItem item)
        {
            if (OnOptionsItemSelected(item))
            {
                return true;
            }

            return SupportFragmentManager.DispatchOptionsItemSelected(item);
        }
    }
}
