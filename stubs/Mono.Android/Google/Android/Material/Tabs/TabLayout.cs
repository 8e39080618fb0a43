// Stand-in for the Android host (Material Components): Google.Android.Material.Tabs.TabLayout: a row of tabs. With
// SetupWithViewPager the tabs follow the pager's adapter (one tab per page, titled by
// GetPageTitleFormatted) and its current page; selecting a tab sets the pager's page.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using AndroidX.ViewPager.Widget;

namespace Google.Android.Material.Tabs
{
    public partial class TabLayout : HorizontalScrollView
    {
        public const int ModeScrollable = 0;
        public const int ModeFixed = 1;
        public const int GravityFill = 0;
        public const int GravityCenter = 1;

        private readonly List<Tab> tabs = new List<Tab>();
        private ViewPager viewPager;
        private PagerAdapter pagerAdapter;
        private int selected = -1;

        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TabLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;

        /// <summary>
        /// Only stored here: unlike Material's TabLayout, changing the mode or gravity in this stub
        /// lays nothing out.
        /// </summary>
        public virtual int TabMode { get; set; } = ModeFixed;

        public virtual int TabGravity { get; set; } = GravityFill;

        public virtual int TabCount => tabs.Count;

        public virtual int SelectedTabPosition => selected;

        public virtual Tab GetTabAt(int index) => index >= 0 && index < tabs.Count ? tabs[index] : null;

        public virtual Tab NewTab() => new Tab(this);

        public virtual void AddTab(Tab tab)
        {
            AddTab(tab, tabs.Count == 0);
        }

        public virtual void AddTab(Tab tab, bool setSelected)
        {
            // Material's TabLayout throws when the tab belongs to another TabLayout; this stub
            // just takes the tab over and adds no tab view.
            tab.Parent = this;
            tabs.Add(tab);
            Renumber();
            if (setSelected)
            {
                SelectTab(tab);
            }
        }

        public virtual void RemoveAllTabs()
        {
            tabs.Clear();
            selected = -1;
        }

        private void Renumber()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                tabs[i].Position = i;
            }
        }

        /// <summary>Selects a tab (a tap on it): raises the tab events and moves the pager.</summary>
        public virtual void SelectTab(Tab tab)
        {
            int index = tab == null ? -1 : tabs.IndexOf(tab);
            if (index == selected)
            {
                if (tab != null)
                {
                    TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                }

                return;
            }

            var old = GetTabAt(selected);
            selected = index;
            if (old != null)
            {
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old));
            }

            if (tab != null)
            {
                TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
                if (viewPager != null && viewPager.CurrentItem != index)
                {
                    viewPager.CurrentItem = index;
                }
            }
        }

        public virtual void SetupWithViewPager(ViewPager pager)
        {
            SetupWithViewPager(pager, true);
        }

        public virtual void SetupWithViewPager(ViewPager pager, bool autoRefresh)
        {
            if (viewPager != null)
            {
                viewPager.PageSelected -= OnPageSelected;
            }

            if (pagerAdapter != null)
            {
                pagerAdapter.DataSetChanged -= OnPagerDataSetChanged;
            }

            viewPager = pager;
            // The adapter is read once here; Material also follows a later adapter swap on the
            // pager, but this stub does not.
            pagerAdapter = pager?.Adapter;
            if (pager != null)
            {
                pager.PageSelected += OnPageSelected;
            }

            if (pagerAdapter != null && autoRefresh)
            {
                pagerAdapter.DataSetChanged += OnPagerDataSetChanged;
            }

            PopulateFromPagerAdapter();
        }

        private void OnPagerDataSetChanged(object sender, EventArgs e)
        {
            PopulateFromPagerAdapter();
        }

        private void OnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
        {
            var tab = GetTabAt(e.Position);
            if (tab != null && e.Position != selected)
            {
                SelectTab(tab);
            }
        }

        private void PopulateFromPagerAdapter()
        {
            RemoveAllTabs();
            if (pagerAdapter == null)
            {
                return;
            }

            for (int i = 0; i < pagerAdapter.Count; i++)
            {
                AddTab(NewTab().SetText(pagerAdapter.GetPageTitleFormatted(i)?.ToString()), false);
            }

            if (viewPager != null && tabs.Count > 0)
            {
                // Material selects the current page's tab through SelectTab, which raises
                // TabSelected, and only when that page is within range; this stub clamps the index
                // and sets it without any event.
                int cur = Math.Min(viewPager.CurrentItem, tabs.Count - 1);
                selected = cur;
            }
        }

        public sealed partial class Tab : Java.Lang.Object
        {
            internal Tab(TabLayout parent)
            {
                Parent = parent;
            }

            public TabLayout Parent { get; internal set; }

            public int Position { get; internal set; } = -1;

            public string Text { get; private set; }

            public View CustomView { get; private set; }

            public Java.Lang.Object Tag { get; private set; }

            public int IconResourceId { get; private set; }

            public bool IsSelected => Parent != null && Parent.SelectedTabPosition == Position;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public Tab SetCustomView(View view)
            {
                CustomView = view;
                return this;
            }

            public Tab SetTag(Java.Lang.Object tag)
            {
                Tag = tag;
                return this;
            }

            public Tab SetIcon(int resId)
            {
                IconResourceId = resId;
                return this;
            }

            public void Select()
            {
                // This stub ignores a tab that has no parent, where Material throws
                // IllegalArgumentException.
                Parent?.SelectTab(this);
            }
        }

        public partial class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        public partial class TabUnselectedEventArgs : EventArgs
        {
            public TabUnselectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        public partial class TabReselectedEventArgs : EventArgs
        {
            public TabReselectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }
}
