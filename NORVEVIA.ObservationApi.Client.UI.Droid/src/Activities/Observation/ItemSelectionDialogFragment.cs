/*
 * Shows a dialog listing the items found for a barcode and passes a tapped item to the hosting
 * activity's observation presenter. The barcode is kept in the arguments bundle, but the item list
 * is only held in a field, so OnCreate puts in an empty list when the fragment is recreated
 * without it. OnCreateView builds the title from the list, OnActivityCreated connects the adapter
 * and its click event, and OnDestroy disconnects it. The presenter decides what a selection does
 * and can close the dialog through CloseDialog. Every dismissal is reported to the activity if it
 * listens for it.
 */
using System.Collections.Generic;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;

using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    public class ItemSelectionDialogFragment : DialogFragment, IItemSelectionDialog
    {
        private RecyclerView _itemsRecyclerView;
        private List<ListViewSheetItem> _items;
        private LinearLayoutManager _itemsLayoutManager;
        private ListViewSheetItemRecyclerViewAdapter _itemsRecyclerAdapter;

        private const string ArgsBarcode = "ArgsBarcode";
        /// <summary>
        /// Reads from Arguments, so the fragment must be created through GetInstance or be given a
        /// bundle some other way.
        /// </summary>
        private string Barcode => Arguments.GetString(ArgsBarcode);

        /// <summary>
        /// Items are set on a field, not the bundle, so a fragment the system recreates starts with
        /// an empty list.
        /// </summary>
        public static ItemSelectionDialogFragment GetInstance(List<ListViewSheetItem> items, string barcode)
        {
            // Set the args
            var args = new Bundle();
            args.PutString(ArgsBarcode, barcode);

            var fragment = new ItemSelectionDialogFragment()
            {
                _items = items,
                Arguments = args
            };
            return fragment;
        }

        /// <summary>
        /// The activity is looked up on every access, so this only works while the fragment is
        /// attached to an activity that implements IHasObservationPresenter; otherwise it throws.
        /// </summary>
        private IObservationPresenterBase Presenter
        {
            get
            {
                if (Activity is IHasObservationPresenter activity)
                {
                    return activity.ObservationPresenterBase;
                }

                throw new System.ApplicationException("AddSubitemsDialogFragment can only be used within an activity that implements IHasObservationPresenter");
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ItemSelectionDialogView, container, false);

            // Recycler View for the list of items
            _itemsRecyclerView = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvItems);

            // Set margins to 0 if we're on API >= 21
            var titleTextView = view.FindViewById<TextView>(Resource.Id.txtTitle);
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var layoutParams = titleTextView.LayoutParameters as LinearLayout.LayoutParams;
                if (layoutParams != null)
                {
                    layoutParams.SetMargins(0, 0, 0, 0);
                    titleTextView.LayoutParameters = layoutParams;
                }
            }

            // With 3 items and barcode ABC this reads "3 items found for barcode 'ABC'"; a
            // recreated fragment shows 0 items.
            var title = string.Format("{0} items found for barcode '{1}'", _items.Count, Barcode);
            titleTextView.Text = title;

            // Return the view
            return view;
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            _itemsLayoutManager = new LinearLayoutManager(Activity);
            _itemsRecyclerView.SetLayoutManager(_itemsLayoutManager);
            // An index of -1 means no row starts out selected.
            _itemsRecyclerAdapter = new ListViewSheetItemRecyclerViewAdapter(_items, Presenter, Activity, false)
            {
                // Set default selected position to none
                SelectedItemIndex = -1
            };

            // This handler is removed in OnDestroy so the adapter does not keep calling into a
            // destroyed fragment.
            _itemsRecyclerAdapter.ListViewSheetItemClicked += OnListViewSheetItemClicked;

            _itemsRecyclerView.SetAdapter(_itemsRecyclerAdapter);
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Keeps the count in the title and the adapter from getting a null list when the
            // system recreates the fragment.
            if (_items == null)
            {
                _items = new List<ListViewSheetItem>();
            }
            SetStyle(StyleNoTitle, Theme);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Lets the user close the dialog with back or by tapping outside it, which also
            // triggers OnDismiss.
            Dialog.SetCancelable(true);
            Dialog.SetCanceledOnTouchOutside(true);
        }

        public override void OnDestroy()
        {
            if (_itemsRecyclerAdapter != null)
            {
                _itemsRecyclerAdapter.ListViewSheetItemClicked -= OnListViewSheetItemClicked;
            }

            base.OnDestroy();
        }

        void OnListViewSheetItemClicked(ListViewSheetItem item, int position)
        {
            Presenter.HandleSelectedItemFromDialog(this, item);
        }

        public void CloseDialog()
        {
            Dismiss();
        }

        public override void OnDismiss(Android.Content.IDialogInterface dialog)
        {
            // The listener is optional; activities that do not implement it are not notified.
            if (Activity is IItemSelectionDialogDismissListener dismissListener)
            {
                dismissListener.OnItemSelectionDialogDismissed();
            }

            base.OnDismiss(dialog);
        }
    }
}
