/*
 * Shows the observation's properties as a clickable list inside ObservationActivity and serves as
 * that activity presenter's properties view. OnResume and OnPause register and unregister the
 * fragment with the presenter. OnCreateView finds the recycler view. OnActivityCreated gives it a
 * linear layout manager and an adapter built without items. The presenter then fills the list
 * through SetItems and updates single rows through RefreshProperty. A click on a row is sent back
 * to the presenter, and the activity's left drawer is then closed.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Android.Views;
using Android.App;
using Android.Widget;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ObservationPropertiesFragment : AndroidX.Fragment.App.Fragment, IObservationPropertiesView
    {
        private RecyclerViewNoAnimations _propertiesRecyclerView;
        private AndroidX.RecyclerView.Widget.LinearLayoutManager _propertiesLayoutManager;
        private PropertyRecyclerAdapter _propertiesRecyclerAdapter;

        /// <summary>
        /// The presenter is looked up on the host activity at every access. It throws
        /// ApplicationException when the host is not an ObservationActivity, and also when the
        /// fragment is detached, because a null Activity makes the cast yield null.
        /// </summary>
        private IObservationPresenter Presenter 
        {
            get
            {
                ObservationActivity activity = Activity as ObservationActivity;
                if (activity == null)
                    throw new ApplicationException("Activity is not of type ObservationActivity");
                return activity.ObservationPresenter;
            }
        }

        public string UserId 
        {
            get
            {
                return AppParams.GetUserId(Activity.ApplicationContext);
            }
        }

        public string SheetId 
        {
            get
            {
                // Read from the host activity's launch intent, so the value is null when the
                // intent carries no "SheetId" extra.
                return Activity.Intent.GetStringExtra("SheetId");
            }

        }

        public List<ListViewPropertyItem> Properties { get; set; }


        public override void OnResume()
        {
            Presenter.OnResumeObservationPropertiesView(this);
            base.OnResume();
        }

        public override void OnPause()
        {
            Presenter.OnPauseObservationPropertiesView(this);
            base.OnPause();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ObservationPropertiesView, container, false);

            _propertiesRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvProperties);

            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            _propertiesLayoutManager = new LinearLayoutManager(Activity);

            _propertiesRecyclerView.SetLayoutManager(_propertiesLayoutManager);

            // The adapter starts with null items; the list gets its contents later, when the
            // presenter calls SetItems.
            _propertiesRecyclerAdapter = new PropertyRecyclerAdapter(Presenter, null);
            _propertiesRecyclerAdapter.OnListViewPropertyItemClicked += OnListViewPropertyItemClicked;

            _propertiesRecyclerView.SetAdapter(_propertiesRecyclerAdapter);
        }

        /// <summary>
        /// Navigation happens only for a non-null item, but the left drawer is closed in either
        /// case whenever the host is an ObservationActivity.
        /// </summary>
        private void OnListViewPropertyItemClicked(ListViewPropertyItem propertyItem, int position)
        {
            if (propertyItem != null)
            {
                Presenter.NavigateToProperty(propertyItem);
            }

            var activity = Activity as ObservationActivity;
            if (activity != null)
            {
                activity.CloseLeftDrawer();
            }
        }

        public void SetItems(ListViewPropertyItem[] items)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // The list is changed on the UI thread, as Android requires for RecyclerView updates,
            // because the caller may be on another thread.
            Activity.RunOnUiThread(() =>
            {
                // Covers items arriving before OnActivityCreated has built the adapter; otherwise
                // the existing adapter just receives the new array.
                if(_propertiesRecyclerAdapter == null) 
                {
                    _propertiesRecyclerAdapter = new PropertyRecyclerAdapter(Presenter, items);
                }
                else
                {
                    _propertiesRecyclerAdapter.SetListViewPropertyItems(items);
                }

                // The adapter is attached only if none is set, so repeated calls do not reset the
                // recycler view's adapter.
                if(_propertiesRecyclerView.GetAdapter() == null)
                {
                    _propertiesRecyclerView.SetAdapter(_propertiesRecyclerAdapter);
                }
            });
        }

        /// <summary>
        /// Unlike SetItems, this runs on the calling thread and expects OnActivityCreated to have
        /// created the adapter already.
        /// </summary>
        public void RefreshProperty(ListViewPropertyItem item)
        {
            _propertiesRecyclerAdapter.UpdateListViewPropertyItem(item);
        }

    }
}
