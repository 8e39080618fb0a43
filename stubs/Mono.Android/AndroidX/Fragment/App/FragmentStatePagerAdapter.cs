// Stand-in for the Android host (AndroidX): AndroidX.Fragment.App.FragmentStatePagerAdapter, a pager adapter whose
// pages are fragments: InstantiateItem adds GetItem(position) to the pager (the container), DestroyItem removes it,
// FinishUpdate commits the changes at once.
using System;
using System.Collections.Generic;
using Android.Runtime;
using Android.Views;
using AndroidX.ViewPager.Widget;

namespace AndroidX.Fragment.App
{
    [Register("androidx/fragment/app/FragmentStatePagerAdapter", DoNotGenerateAcw = true)]
    public abstract partial class FragmentStatePagerAdapter : PagerAdapter
    {
        public const int BehaviorSetUserVisibleHint = 0;
        public const int BehaviorResumeOnlyCurrentFragment = 1;

        private readonly FragmentManager fragmentManager;
        private readonly List<Fragment> fragments = new List<Fragment>();
        private FragmentTransaction currentTransaction;
        private Fragment currentPrimaryItem;

        protected FragmentStatePagerAdapter(FragmentManager fm)
            : this(fm, BehaviorSetUserVisibleHint)
        {
        }

        protected FragmentStatePagerAdapter(FragmentManager fm, int behavior)
        {
            fragmentManager = fm;
            Behavior = behavior;
        }

        protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public int Behavior { get; }

        public abstract Fragment GetItem(int position);

        /// <summary>
        /// The body is empty in this stub, unlike AndroidX, which throws IllegalStateException when
        /// the pager container has no view id.
        /// </summary>
        public override void StartUpdate(ViewGroup container)
        {
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            if (position < fragments.Count && fragments[position] != null)
            {
                return fragments[position];
            }

            if (currentTransaction == null)
            {
                currentTransaction = fragmentManager.BeginTransaction();
            }

            var fragment = GetItem(position);
            while (fragments.Count <= position)
            {
                fragments.Add(null);
            }

            fragment.UserVisibleHint = false;
            fragments[position] = fragment;
            fragment.ContainerView = container;
            currentTransaction.Add(container?.Id ?? 0, fragment);
            return fragment;
        }

        /// <summary>
        /// This stub keeps no saved state for the removed page, unlike AndroidX, which saves the
        /// fragment's instance state so a later InstantiateItem at that position can restore it.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = (Fragment)@object;
            if (currentTransaction == null)
            {
                currentTransaction = fragmentManager.BeginTransaction();
            }

            if (position < fragments.Count)
            {
                fragments[position] = null;
            }

            currentTransaction.Remove(fragment);
            if (ReferenceEquals(fragment, currentPrimaryItem))
            {
                currentPrimaryItem = null;
            }
        }

        /// <summary>
        /// Behavior is ignored here, so UserVisibleHint is always toggled, unlike AndroidX, which
        /// uses SetMaxLifecycle under BehaviorResumeOnlyCurrentFragment.
        /// </summary>
        public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
        {
            var fragment = @object as Fragment;
            if (!ReferenceEquals(fragment, currentPrimaryItem))
            {
                if (currentPrimaryItem != null)
                {
                    currentPrimaryItem.UserVisibleHint = false;
                }

                if (fragment != null)
                {
                    fragment.UserVisibleHint = true;
                }

                currentPrimaryItem = fragment;
            }
        }

        public override void FinishUpdate(ViewGroup container)
        {
            if (currentTransaction != null)
            {
                var transaction = currentTransaction;
                currentTransaction = null;
                transaction.CommitNowAllowingStateLoss();
            }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return @object is Fragment fragment && ReferenceEquals(fragment.View, view);
        }
    }
}
