// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.FragmentTransaction, a set of fragment operations
// applied together. Commit queues it on the main thread (Application.Host.Post); CommitNow applies it at once.
using System;
using System.Collections.Generic;

namespace AndroidX.Fragment.App
{
    public partial class FragmentTransaction : Java.Lang.Object
    {
        public const int TransitNone = 0;
        public const int TransitUnset = -1;
        public const int TransitFragmentOpen = 4097;
        public const int TransitFragmentClose = 8194;
        public const int TransitFragmentFade = 4099;

        internal enum OpKind
        {
            Add,
            Replace,
            Remove,
            Hide,
            Show,
            Detach,
            Attach
        }

        internal sealed class Op
        {
            public OpKind Kind;
            public Fragment Fragment;
            public int ContainerId;
            public string Tag;
        }

        private readonly FragmentManager manager;
        private bool committed;

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        internal List<Op> Ops { get; } = new List<Op>();

        internal bool AddToBackStackFlag { get; private set; }

        public string BackStackName { get; private set; }

        public int Transition { get; private set; }

        public bool IsEmpty => Ops.Count == 0;

        public virtual FragmentTransaction Add(Fragment fragment, string tag)
        {
            return AddOp(OpKind.Add, fragment, 0, tag);
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment)
        {
            return AddOp(OpKind.Add, fragment, containerViewId, null);
        }

        public virtual FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            return AddOp(OpKind.Add, fragment, containerViewId, tag);
        }

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            return AddOp(OpKind.Replace, fragment, containerViewId, null);
        }

        public virtual FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag)
        {
            return AddOp(OpKind.Replace, fragment, containerViewId, tag);
        }

        public virtual FragmentTransaction Remove(Fragment fragment)
        {
            return AddOp(OpKind.Remove, fragment, 0, null);
        }

        public virtual FragmentTransaction Hide(Fragment fragment)
        {
            return AddOp(OpKind.Hide, fragment, 0, null);
        }

        public virtual FragmentTransaction Show(Fragment fragment)
        {
            return AddOp(OpKind.Show, fragment, 0, null);
        }

        public virtual FragmentTransaction Detach(Fragment fragment)
        {
            return AddOp(OpKind.Detach, fragment, 0, null);
        }

        public virtual FragmentTransaction Attach(Fragment fragment)
        {
            return AddOp(OpKind.Attach, fragment, 0, null);
        }

        public virtual FragmentTransaction AddToBackStack(string name)
        {
            AddToBackStackFlag = true;
            BackStackName = name;
            return this;
        }

        /// <summary>
        /// This stub only clears the flag, unlike AndroidX, which throws IllegalStateException when
        /// AddToBackStack was already called.
        /// </summary>
        public virtual FragmentTransaction DisallowAddToBackStack()
        {
            AddToBackStackFlag = false;
            return this;
        }

        public virtual FragmentTransaction SetTransition(int transit)
        {
            Transition = transit;
            return this;
        }

        /// <summary>
        /// Both overloads ignore their animation ids in this stub, unlike AndroidX, which records
        /// them for the transaction's operations.
        /// </summary>
        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit)
        {
            return this;
        }

        public virtual FragmentTransaction SetCustomAnimations(int enter, int exit, int popEnter, int popExit)
        {
            return this;
        }

        public virtual FragmentTransaction SetReorderingAllowed(bool reorderingAllowed)
        {
            return this;
        }

        /// <summary>
        /// This stub always returns 0, unlike AndroidX, which returns the back stack entry id after
        /// AddToBackStack and a negative number otherwise.
        /// </summary>
        public virtual int Commit()
        {
            MarkCommitted();
            manager.Enqueue(this);
            return 0;
        }

        public virtual int CommitAllowingStateLoss()
        {
            return Commit();
        }

        /// <summary>
        /// This stub applies the transaction even after AddToBackStack, unlike AndroidX, where
        /// CommitNow throws IllegalStateException in that case.
        /// </summary>
        public virtual void CommitNow()
        {
            MarkCommitted();
            manager.ExecuteNow(this);
        }

        public virtual void CommitNowAllowingStateLoss()
        {
            CommitNow();
        }

        private void MarkCommitted()
        {
            if (committed)
            {
                throw new Java.Lang.IllegalStateException("commit already called");
            }

            committed = true;
        }

        private FragmentTransaction AddOp(OpKind kind, Fragment fragment, int containerId, string tag)
        {
            if (fragment == null)
            {
                throw new Java.Lang.IllegalArgumentException("Cannot " + kind + " a null fragment");
            }

            Ops.Add(new Op { Kind = kind, Fragment = fragment, ContainerId = containerId, Tag = tag });
            return this;
        }
    }
}
