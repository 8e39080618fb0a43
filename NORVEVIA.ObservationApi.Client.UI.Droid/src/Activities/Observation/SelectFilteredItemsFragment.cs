/*
 * Lets the user pick filtered sheet items from a searchable multi-select list. OnCreateView
 * creates the presenter from the default context and hands it this view. OnItemsUpdated rebuilds
 * the list adapter from the presenter's selectable items, and taps go back to the presenter as
 * select or deselect calls. Saving is triggered by a local broadcast with IntentActionSave, which
 * is heard only between OnResume and OnPause. Close sets the activity result but does not finish
 * the activity.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using Fragment = AndroidX.Fragment.App.Fragment;
using Android.App;
using Android.Content;
using Resource = NORVEVIA.ObservationApi.Client.UI.Droid.Resource;
using AndroidX.LocalBroadcastManager.Content;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class SelectFilteredItemsFragment : Fragment, ISelectFilteredItemsView, Adapters.SelectableRecyclerViewAdapter.MultiSelectRecyclerViewAdapter.IOnClickListener
    {
        /// <summary>
        /// Broadcasting this action through LocalBroadcastManager makes a resumed instance call
        /// Presenter.Save.
        /// </summary>
        public const string IntentActionSave = "SelectFilteredItemsFragment.Save";

        RecyclerView _rvItems;
        private AppCompatButton _btnClear;
        IMenuItem _searchViewMenuItem;
        SearchView _searchView;

        private ISelectFilteredItemsPresenter Presenter { get; set; }

        /// <summary>
        /// Read back from the RecyclerView each time, and null until OnItemsUpdated has set an
        /// adapter.
        /// </summary>
        private Adapters.SelectableRecyclerViewAdapter.MultiSelectRecyclerViewAdapter Adapter
        {
            get { return _rvItems?.GetAdapter() as Adapters.SelectableRecyclerViewAdapter.MultiSelectRecyclerViewAdapter; }
        }

        private SaveReceiver _saveBroadcastReceiver;

        public static SelectFilteredItemsFragment NewInstance()
        {
            var fragment = new SelectFilteredItemsFragment();

            return fragment;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var rootView = inflater.Inflate(Resource.Layout.SelectFilteredItemsFragmentView, container, false);

            _rvItems = rootView.FindViewById<RecyclerView>(Resource.Id.rvItems);
            _btnClear = rootView.FindViewById<AppCompatButton>(Resource.Id.btnClear);
            _btnClear.Click += ClearButtonOnClick;

            // The presenter must exist before Subtitle is read and before OnCreate receives this
            // view.
            CreatePresenter();

            var txtInfo = rootView.FindViewById<AppCompatTextView>(Resource.Id.txtInfo);

            txtInfo.Text = Presenter.Subtitle;

            Presenter.OnCreate(this);

            // Needed so that OnCreateOptionsMenu is called for this fragment.
            HasOptionsMenu = true;
            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();

            _saveBroadcastReceiver = new SaveReceiver(() =>
            {
                Presenter.Save(this);
            });

            // Registered on each resume and removed in OnPause, so a save broadcast that arrives
            // while the fragment is paused is dropped.
            LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_saveBroadcastReceiver, new IntentFilter(IntentActionSave));
        }

        public override void OnPause()
        {
            base.OnPause();

            if (_saveBroadcastReceiver != null)
            {
                LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_saveBroadcastReceiver);
                _saveBroadcastReceiver = null;
            }
        }

        private void CreatePresenter()
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            if (context == null)
            {
                // Without a default context no presenter can be made, so view creation fails here.
                throw new ApplicationException(string.Format("Unable to create presenter. No default context"));
            }

            Presenter = context.CreateSelectFilteredItemsPresenter();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.SearchMenuLeft, menu);

            _searchViewMenuItem = menu.FindItem(Resource.Id.action_search);
            var actionView = AndroidX.Core.View.MenuItemCompat.GetActionView(_searchViewMenuItem);
            _searchView = (SearchView)actionView;

            _searchView.QueryTextChange += (s, e) =>
            {
                // Filtering runs on every keystroke through the adapter's filter, which requires
                // OnItemsUpdated to have set an adapter already.
                Adapter.Filter.InvokeFilter(e.NewText);
            };

            _searchView.QueryTextSubmit += (s, e) =>
            {
                // Submitting only clears focus and marks the event handled, because the
                // text-change handler has already filtered the list.
                _searchView.ClearFocus();
                e.Handled = true;
            };

            base.OnCreateOptionsMenu(menu, inflater);
        }

        private void ClearButtonOnClick(object sender, EventArgs e)
        {
            // Resets the presenter's filter, then collapses the search view if the menu has been
            // created.
            Presenter.ResetFilter(this);
            CloseSearchView();
        }

        public void Close(bool success)
        {
            // Sets the result only; the activity is not finished here.
            Activity.SetResult(success ? Result.Ok : Result.Canceled);
        }

        private void CloseSearchView()
        {
            if (_searchView != null && _searchViewMenuItem != null)
            {
                _searchViewMenuItem.CollapseActionView();
            }
        }

        public void OnItemsUpdated()
        {
            // Each presenter item becomes a row keyed by ItemId, with DisplayName as the name,
            // Barcode as the description, and its current selection state.
            var items = Presenter.SelectableListViewSheetItems.Select(i =>
                    new Adapters.SelectableRecyclerViewAdapter.MultiSelectRecyclerViewAdapter.MultiSelectRecylerViewItem()
                    {
                        Id = i.ListViewSheetItem.Item.ItemId,
                        Name = i.ListViewSheetItem.Item.DisplayName,
                        Description = i.ListViewSheetItem.Item.Barcode,
                        Selected = i.Selected
                    }).ToList();

            // A new adapter is built and set on every update instead of refreshing the old one.
            var adapter = new Adapters.SelectableRecyclerViewAdapter.MultiSelectRecyclerViewAdapter(this, items);

            _rvItems.SetAdapter(adapter);
        }

        public void OnItemClicked(string itemId, bool newSelectedState)
        {
            // Finds the clicked row's item by ItemId. If no item matches, null is passed on to the
            // presenter.
            var item = Presenter.SelectableListViewSheetItems.FirstOrDefault(i => i.ListViewSheetItem.Item.ItemId == itemId);

            if (newSelectedState)
            {
                Presenter.SelectItem(item);
            }
            else
            {
                Presenter.DeselectItem(item);
            }
        }
        
        /// <summary>
        /// Wraps an Action so the fragment can react to the save broadcast. A null action makes
        /// OnReceive do nothing.
        /// </summary>
        private class SaveReceiver : BroadcastReceiver
        {
            private Action _saveAction;

            public SaveReceiver(Action saveAction)
            {
                _saveAction = saveAction;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _saveAction?.Invoke();
            }
        }
    }
}
