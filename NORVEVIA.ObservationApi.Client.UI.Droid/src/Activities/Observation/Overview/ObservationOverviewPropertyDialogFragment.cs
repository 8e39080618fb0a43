/*
 * Shows one property editor as a dialog over the observation overview screen. NewInstance builds
 * the argument bundle with CreateDefaultArguments and adds the row position. It then creates an
 * embedded PropertyFragment in plain overview or subitem mode and keeps it in _propertyFragment,
 * which supplies the photo and value views. Once the activity exists, the fragment tells the
 * overview presenter which item is selected and marks the dialog as open. Cancelling reports the
 * row and property back to the presenter and clears that flag.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using System;
using ValueViews = NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.Overview
{
    public class ObservationOverviewPropertyDialogFragment : PropertyDialogFragment
    {
        private const string ParameterItemRowPosition = "ItemRowPosition";

        /// <summary>
        /// Read from the arguments bundle each time; falls back to row 0 when the key is missing.
        /// </summary>
        public int ItemRowPosition => Arguments.GetInt(ParameterItemRowPosition, 0);

        /// <summary>
        /// Looked up from the host activity on every access, so it only works once the fragment is
        /// attached to an ObservationOverviewActivity; any other host, or no host, throws.
        /// </summary>
        private IObservationOverviewPresenter OverviewPresenter
        {
            get
            {
                if (Activity is ObservationOverviewActivity overviewActivity)
                {
                    return overviewActivity.ObservationOverviewPresenter;
                }
                throw new ApplicationException("ObservationOverviewPropertyDialogFragment can only be used within an ObservationOverviewActivity");
            }
        }

        public static ObservationOverviewPropertyDialogFragment NewInstance(string userId, string sheetId, string propertyId, string itemId,
            string propertyValueGroupId, int rowPosition, bool isSubitem)
        {
            var arguments = CreateDefaultArguments(userId, sheetId, propertyId, itemId);
            arguments.PutInt(ParameterItemRowPosition, rowPosition);

            var propertyDialog = new ObservationOverviewPropertyDialogFragment { Arguments = arguments };
            // isSubitem decides which overview mode the embedded fragment is created in.
            var propertyFragment = PropertyFragment.NewInstance(userId, sheetId, propertyId, propertyValueGroupId,
                isSubitem ? PropertyFragment.ObservationOverviewSubItem
                                                    : PropertyFragment.ObservationOverview);
            propertyDialog._propertyFragment = propertyFragment;
            return propertyDialog;
        }

        public IPropertyPhotoView PropertyPhotoView => _propertyFragment.PropertyPhotoView;

        public ValueViews.ValueContainerViewBase ValueContainerView => _propertyFragment.PropertyValueView;

        /// <summary>
        /// The presenter is reached only here, after the host activity is created, because the
        /// lookup needs Activity to be set.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            OverviewPresenter.SetSelectedListViewSheetItemForOverview(ItemId);
            OverviewPresenter.IsDialogOpened = true;
        }

        public override void OnCancel(IDialogInterface dialog)
        {
            base.OnCancel(dialog);
            // The presenter gets the row position and property of the closed dialog before the
            // open flag is cleared.
            OverviewPresenter.OnPropertyDialogClosed(ItemRowPosition, PropertyId);
            OverviewPresenter.IsDialogOpened = false;
        }
    }
}
