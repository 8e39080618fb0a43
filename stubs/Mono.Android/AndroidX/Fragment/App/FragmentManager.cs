// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.FragmentManager. Keeps the fragments added to an
// activity (or to a parent fragment: ChildFragmentManager) by container id and tag, applies transactions, keeps a
// back stack, and moves every fragment through its lifecycle as far as its host is (attach, create, create view,
// activity created, start, resume, and back down). A fragment's view goes into the container view with its
// container id, looked up in the activity's view tree (or the parent fragment's view) when the view is created.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Views;

namespace AndroidX.Fragment.App
{
    public partial class FragmentManager : Java.Lang.Object
    {
        internal const int StateInitializing = 0;
        internal const int StateAttached = 1;
        internal const int StateCreated = 2;
        internal const int StateViewCreated = 3;
        internal const int StateStarted = 4;
        internal const int StateResumed = 5;

        private readonly FragmentActivity activity;
        private readonly Fragment parent;
        private readonly List<Fragment> added = new List<Fragment>();
        private readonly List<FragmentTransaction> pending = new List<FragmentTransaction>();
        private readonly List<BackStackRecord> backStack = new List<BackStackRecord>();
        private bool executing;
        private bool postScheduled;

        /// <summary>A child manager (made when first asked for) starts at its parent fragment's state.</summary>
        internal FragmentManager(FragmentActivity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
            CurrentState = parent?.State ?? StateInitializing;
        }

        /// <summary>The activity the fragments live in (for a child manager: its parent fragment's activity).</summary>
        public FragmentActivity HostActivity => parent != null ? parent.Activity : activity;

        /// <summary>The fragment whose child manager this is, or null for an activity's manager.</summary>
        public Fragment ParentFragment => parent;

        /// <summary>How far the host is in its lifecycle (the state added fragments are brought to).</summary>
        internal int CurrentState { get; private set; }

        /// <summary>The fragments added now, in the order they were added.</summary>
        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        public bool IsDestroyed => CurrentState == StateInitializing && HostActivity != null && HostActivity.IsDestroyed;

        public virtual FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        public virtual Fragment FindFragmentById(int id)
        {
            for (var i = added.Count - 1; i >= 0; i--)
            {
                if (added[i].Id == id)
                {
                    return added[i];
                }
            }

            foreach (var record in backStack)
            {
                var f = record.Removed.Select(r => r.Fragment).LastOrDefault(x => x.Id == id);
                if (f != null)
                {
                    return f;
                }
            }

            return null;
        }

        public virtual Fragment FindFragmentByTag(string tag)
        {
            if (tag == null)
            {
                return null;
            }

            for (var i = added.Count - 1; i >= 0; i--)
            {
                if (added[i].Tag == tag)
                {
                    return added[i];
                }
            }

            foreach (var record in backStack)
            {
                var f = record.Removed.Select(r => r.Fragment).LastOrDefault(x => x.Tag == tag);
                if (f != null)
                {
                    return f;
                }
            }

            return null;
        }

        public virtual bool ExecutePendingTransactions()
        {
            // A nested call returns false here, whereas AndroidX throws IllegalStateException when
            // transactions are executed while it is already executing.
            if (executing)
            {
                return false;
            }

            var didSomething = false;
            executing = true;
            try
            {
                while (true)
                {
                    FragmentTransaction next;
                    lock (pending)
                    {
                        if (pending.Count == 0)
                        {
                            break;
                        }

                        next = pending[0];
                        pending.RemoveAt(0);
                    }

                    Apply(next);
                    didSomething = true;
                }
            }
            finally
            {
                executing = false;
            }

            return didSomething;
        }

        public virtual void PopBackStack()
        {
            Android.App.Application.PostToMainThread(() => PopBackStackImmediate(), 0);
        }

        public virtual bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (backStack.Count == 0)
            {
                return false;
            }

            var record = backStack[backStack.Count - 1];
            backStack.RemoveAt(backStack.Count - 1);
            executing = true;
            try
            {
                // Only adds and removals are reversed, so hide, show, detach and attach from the
                // popped transaction stay in effect, whereas AndroidX reverses every operation of
                // the record.
                foreach (var f in record.Added)
                {
                    RemoveFragment(f);
                }

                foreach (var r in record.Removed)
                {
                    AddFragment(r.Fragment, r.ContainerId, r.Tag);
                }

                MoveAll();
            }
            finally
            {
                executing = false;
            }

            ExecutePendingTransactions();
            return true;
        }

        /// <summary>For the layout inflater: a &lt;fragment&gt; element of a layout. The fragment is added with the
        /// element's id and tag, created at once and its view (to be put into the parent) returned.</summary>
        public virtual View AddFragmentFromLayout(Fragment fragment, int id, string tag, ViewGroup parentView)
        {
            var existing = id != 0 ? FindFragmentById(id) : FindFragmentByTag(tag);
            if (existing != null && existing.GetType() == fragment.GetType())
            {
                return existing.View;
            }

            fragment.InLayout = true;
            AddFragment(fragment, id, tag);
            executing = true;
            try
            {
                MoveToState(fragment, Math.Max(StateCreated, Math.Min(CurrentState, StateCreated)), true);
                if (fragment.View == null)
                {
                    fragment.PerformCreateView(parentView);
                }
            }
            finally
            {
                executing = false;
            }

            return fragment.View;
        }

        // ---- what transactions and hosts call ----

        internal void Enqueue(FragmentTransaction transaction)
        {
            lock (pending)
            {
                pending.Add(transaction);
                if (postScheduled)
                {
                    return;
                }

                postScheduled = true;
            }

            Android.App.Application.PostToMainThread(() =>
            {
                lock (pending)
                {
                    postScheduled = false;
                }

                ExecutePendingTransactions();
            }, 0);
        }

        internal void ExecuteNow(FragmentTransaction transaction)
        {
            // During execution a commitNow is queued instead of run, whereas AndroidX throws
            // IllegalStateException in this case.
            if (executing)
            {
                Enqueue(transaction);
                return;
            }

            ExecutePendingTransactions();
            executing = true;
            try
            {
                Apply(transaction);
            }
            finally
            {
                executing = false;
            }

            ExecutePendingTransactions();
        }

        /// <summary>The host reached a lifecycle state: added fragments follow it (pending transactions first).</summary>
        internal void DispatchState(int state)
        {
            if (state == CurrentState)
            {
                ExecutePendingTransactions();
                return;
            }

            CurrentState = state;
            ExecutePendingTransactions();
            executing = true;
            try
            {
                MoveAll();
            }
            finally
            {
                executing = false;
            }

            ExecutePendingTransactions();
        }

        /// <summary>Raises the state only (used by Perform* to catch up when a base call was left out).</summary>
        internal void EnsureState(int state)
        {
            if (CurrentState < state)
            {
                DispatchState(state);
            }
            else
            {
                ExecutePendingTransactions();
            }
        }

        internal bool DispatchCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            var show = false;
            foreach (var f in added.ToList())
            {
                // Unlike AndroidX, there is no menu-visibility check, and detached fragments (held
                // at StateCreated) still take part because they stay in the added list.
                if (f.State < StateCreated || f.HiddenFlag)
                {
                    continue;
                }

                if (f.HasOptionsMenu)
                {
                    f.OnCreateOptionsMenu(menu, inflater);
                    show = true;
                }

                if (f.ChildManagerIfCreated != null)
                {
                    show |= f.ChildManagerIfCreated.DispatchCreateOptionsMenu(menu, inflater);
                }
            }

            return show;
        }

        internal bool DispatchPrepareOptionsMenu(IMenu menu)
        {
            var show = false;
            foreach (var f in added.ToList())
            {
                if (f.State < StateCreated || f.HiddenFlag)
                {
                    continue;
                }

                if (f.HasOptionsMenu)
                {
                    f.OnPrepareOptionsMenu(menu);
                    show = true;
                }

                if (f.ChildManagerIfCreated != null)
                {
                    show |= f.ChildManagerIfCreated.DispatchPrepareOptionsMenu(menu);
                }
            }

            return show;
        }

        internal bool DispatchOptionsItemSelected(IMenuItem item)
        {
            foreach (var f in added.ToList())
            {
                if (f.State < StateCreated || f.HiddenFlag)
                {
                    continue;
                }

                if (f.HasOptionsMenu && f.OnOptionsItemSelected(item))
                {
                    return true;
                }

                if (f.ChildManagerIfCreated != null && f.ChildManagerIfCreated.DispatchOptionsItemSelected(item))
                {
                    return true;
                }
            }

            return false;
        }

        internal void DispatchConfigurationChanged(Configuration newConfig)
        {
            foreach (var f in added.ToList())
            {
                f.OnConfigurationChanged(newConfig);
                f.ChildManagerIfCreated?.DispatchConfigurationChanged(newConfig);
            }
        }

        internal void DispatchLowMemory()
        {
            foreach (var f in added.ToList())
            {
                f.OnLowMemory();
                f.ChildManagerIfCreated?.DispatchLowMemory();
            }
        }

        // ---- inside ----

        private void Apply(FragmentTransaction t)
        {
            var record = new BackStackRecord(t.BackStackName);
            foreach (var op in t.Ops)
            {
                var f = op.Fragment;
                switch (op.Kind)
                {
                    case FragmentTransaction.OpKind.Add:
                        AddFragment(f, op.ContainerId, op.Tag);
                        record.Added.Add(f);
                        break;
                    case FragmentTransaction.OpKind.Replace:
                        foreach (var old in added.Where(x => x.Id == op.ContainerId && !ReferenceEquals(x, f)).ToList())
                        {
                            record.Removed.Add(new Removal(old, old.Id, old.Tag));
                            RemoveFragment(old);
                        }

                        AddFragment(f, op.ContainerId, op.Tag);
                        record.Added.Add(f);
                        break;
                    case FragmentTransaction.OpKind.Remove:
                        if (added.Contains(f))
                        {
                            record.Removed.Add(new Removal(f, f.Id, f.Tag));
                            RemoveFragment(f);
                        }

                        break;
                    case FragmentTransaction.OpKind.Hide:
                    case FragmentTransaction.OpKind.Show:
                        var hide = op.Kind == FragmentTransaction.OpKind.Hide;
                        if (f.HiddenFlag != hide)
                        {
                            f.HiddenFlag = hide;
                            if (f.View != null)
                            {
                                f.View.Visibility = hide ? ViewStates.Gone : ViewStates.Visible;
                            }

                            f.OnHiddenChanged(hide);
                        }

                        break;
                    case FragmentTransaction.OpKind.Detach:
                        // Detach keeps the fragment in the added list here, with TargetState
                        // capping it at StateCreated, whereas AndroidX removes it from the added
                        // list, so it no longer appears in Fragments.
                        f.DetachedFlag = true;
                        break;
                    case FragmentTransaction.OpKind.Attach:
                        f.DetachedFlag = false;
                        break;
                }
            }

            if (t.AddToBackStackFlag)
            {
                backStack.Add(record);
            }

            MoveAll();
            foreach (var removal in record.Removed)
            {
                if (!added.Contains(removal.Fragment))
                {
                    MoveToState(removal.Fragment, StateInitializing, false);
                }
            }
        }

        private void AddFragment(Fragment f, int containerId, string tag)
        {
            // Adding a fragment that is already added is ignored here, whereas AndroidX throws
            // IllegalStateException.
            if (added.Contains(f))
            {
                return;
            }

            if (containerId != 0)
            {
                // A new container id or tag silently overwrites the old one, whereas AndroidX
                // throws when a fragment's tag or container id would change.
                f.Id = containerId;
            }

            if (tag != null)
            {
                f.Tag = tag;
            }

            f.Removing = false;
            f.FragmentManager = this;
            f.ParentFragment = parent;
            added.Add(f);
        }

        private void RemoveFragment(Fragment f)
        {
            if (!added.Remove(f))
            {
                return;
            }

            f.Removing = true;
            // Removed fragments are always taken down to StateInitializing, so one kept in a back
            // stack record is detached and destroyed and then attached and created anew on pop,
            // whereas AndroidX keeps such a fragment at the created state.
            MoveToState(f, StateInitializing, false);
        }

        private void MoveAll()
        {
            foreach (var f in added.ToList())
            {
                if (added.Contains(f))
                {
                    MoveToState(f, TargetState(f), false);
                }
            }
        }

        private int TargetState(Fragment f)
        {
            var target = CurrentState;
            if (f.DetachedFlag)
            {
                target = Math.Min(target, StateCreated);
            }

            return target;
        }

        private ViewGroup FindContainer(int id)
        {
            if (id == 0)
            {
                return null;
            }

            if (parent != null)
            {
                return parent.View?.FindViewById(id) as ViewGroup;
            }

            return HostActivity?.FindViewById(id) as ViewGroup;
        }

        internal void MoveToState(Fragment f, int target, bool force)
        {
            var host = HostActivity;
            if (host == null && target > StateInitializing)
            {
                return;
            }

            // up
            if (f.State < StateAttached && target >= StateAttached)
            {
                f.Activity = host;
                f.FragmentManager = this;
                f.ParentFragment = parent;
                f.PerformAttach(host);
                f.State = StateAttached;
            }

            if (f.State < StateCreated && target >= StateCreated)
            {
                f.PerformCreate();
                f.State = StateCreated;
                f.ChildManagerIfCreated?.DispatchState(StateCreated);
            }

            if (f.State < StateViewCreated && target >= StateViewCreated)
            {
                if (f.View == null)
                {
                    var container = f.ContainerView ?? FindContainer(f.Id);
                    f.PerformCreateView(container);
                    // When the container id does not resolve to a view, the view is created but
                    // placed nowhere, whereas AndroidX throws IllegalArgumentException for a
                    // missing container.
                    if (f.View != null && container != null && f.PlacesViewInContainer)
                    {
                        if (f.View.Parent is ViewGroup oldParent && !ReferenceEquals(oldParent, container))
                        {
                            oldParent.RemoveView(f.View);
                        }

                        if (f.View.Parent == null)
                        {
                            container.AddView(f.View);
                        }
                    }

                    if (f.View != null && f.HiddenFlag)
                    {
                        f.View.Visibility = ViewStates.Gone;
                    }
                }

                f.PerformActivityCreated();
                f.State = StateViewCreated;
                f.ChildManagerIfCreated?.DispatchState(StateViewCreated);
            }

            if (f.State < StateStarted && target >= StateStarted)
            {
                f.PerformStart();
                f.State = StateStarted;
                f.ChildManagerIfCreated?.DispatchState(StateStarted);
            }

            if (f.State < StateResumed && target >= StateResumed)
            {
                f.PerformResume();
                f.State = StateResumed;
                f.ChildManagerIfCreated?.DispatchState(StateResumed);
            }

            // down
            if (f.State >= StateResumed && target < StateResumed)
            {
                f.ChildManagerIfCreated?.DispatchState(StateStarted);
                f.PerformPause();
                f.State = StateStarted;
            }

            if (f.State >= StateStarted && target < StateStarted)
            {
                f.ChildManagerIfCreated?.DispatchState(StateViewCreated);
                f.PerformStop();
                f.State = StateViewCreated;
            }

            if (f.State >= StateViewCreated && target < StateViewCreated)
            {
                f.ChildManagerIfCreated?.DispatchState(StateCreated);
                f.PerformDestroyView();
                if (f.View?.Parent is ViewGroup viewParent)
                {
                    viewParent.RemoveView(f.View);
                }

                f.View = null;
                f.State = StateCreated;
            }

            if (f.State >= StateCreated && target < StateCreated)
            {
                f.ChildManagerIfCreated?.DispatchState(StateInitializing);
                f.PerformDestroy();
                f.State = StateAttached;
            }

            if (f.State >= StateAttached && target < StateAttached)
            {
                f.PerformDetach();
                f.State = StateInitializing;
                f.Activity = null;
                if (f.Removing)
                {
                    f.FragmentManager = null;
                }
            }
        }

        private sealed class Removal
        {
            public Removal(Fragment fragment, int containerId, string tag)
            {
                Fragment = fragment;
                ContainerId = containerId;
                Tag = tag;
            }

            public Fragment Fragment { get; }

            public int ContainerId { get; }

            public string Tag { get; }
        }

        private sealed class BackStackRecord
        {
            public BackStackRecord(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public List<Fragment> Added { get; } = new List<Fragment>();

            public List<Removal> Removed { get; } = new List<Removal>();
        }
    }
}
