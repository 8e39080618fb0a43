/*
 * Shows a read-only list of the sheet being added, with one row per AddSheetField. Each row's
 * label and value are pulled from the host through ICallback when the row is bound. ICallback
 * comes from the host's Context, while the AddSheetWizardActivity cast decides whether the title
 * and the Save action appear. On resume the fragment registers two local broadcast receivers and,
 * if it has no adapter yet, builds one from SummaryFields. A BroadcastSummaryFieldsUpdated
 * broadcast rebuilds the adapter from the current field list. An "addsheet.sheet.updated"
 * broadcast only asks the existing adapter to rebind, so changed values show. Both receivers are
 * unregistered and cleared on detach.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;

using AndroidX.Core.Content;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.RecyclerView.Widget;

using static Android.Views.View;

using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetWizard
{
    public class SheetSummaryFragment : AndroidX.Fragment.App.Fragment
    {
        private RecyclerViewNoAnimations _rvSummary;
        private SummaryRecyclerAdapter _adapter;

        /// <summary>
        /// Both receivers are created in OnResume and unregistered in OnDetach; the null checks
        /// there stop duplicate registration across repeated resumes.
        /// </summary>
        private FieldsUpdateReceiver _fieldsReceiver;
        private SheetUpdateReceiver _sheetUpdateReceiver;

        /// <summary>
        /// Item id used to recognise the Save entry in OnOptionsItemSelected.
        /// </summary>
        private const int MenuItemIdSave = 4312;

        /// <summary>
        /// A local broadcast with this action makes the fragment rebuild its rows from the host's
        /// SummaryFields.
        /// </summary>
        public const string BroadcastSummaryFieldsUpdated = "addsheet.summaryfields.updated";

        /// <summary>
        /// Null when the Context does not implement ICallback; the row binders then pass null
        /// labels and values.
        /// </summary>
        private ICallback CallbackParent => Context as ICallback;

        private AddSheetWizardActivity WizardActivity => Activity as AddSheetWizardActivity;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Without this the framework does not call OnCreateOptionsMenu for this fragment, and
            // the Save item would not be added.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.SheetSummaryFragmentView, container, false);

            _rvSummary = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvSummary);

            TextView txtTitle = view.FindViewById<TextView>(Resource.Id.txtTitle);
            // When the host is not the wizard activity, the title bar is hidden instead of filled.
            if (WizardActivity == null)
            {
                view.FindViewById(Resource.Id.titleView).Visibility = ViewStates.Gone;
            }
            else
            {
                ObservationApiContext context = ObservationApiContextManager.Instance.GetDefaultContext();
                txtTitle.Text = context.Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized) + " summary";
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            if (_fieldsReceiver is null)
            {
                _fieldsReceiver = new FieldsUpdateReceiver(this);
                LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_fieldsReceiver, new IntentFilter(BroadcastSummaryFieldsUpdated));
            }

            if (_sheetUpdateReceiver is null)
            {
                _sheetUpdateReceiver = new SheetUpdateReceiver(this);
                LocalBroadcastManager.GetInstance(Context).RegisterReceiver(_sheetUpdateReceiver, new IntentFilter("addsheet.sheet.updated"));
            }
            
            // Only a resume with no adapter builds one, so returning to the fragment keeps the
            // existing rows; later list changes arrive through the fields broadcast.
            if (_adapter is null)
            {
                // When SummaryFields is null no adapter is made yet, and a later fields broadcast
                // can create it.
                if (CallbackParent?.SummaryFields != null)
                {
                    SetFields(CallbackParent.SummaryFields);
                }
            }
        }

        public override void OnDetach()
        {
            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_fieldsReceiver);
            _fieldsReceiver = null;

            LocalBroadcastManager.GetInstance(Context).UnregisterReceiver(_sheetUpdateReceiver);
            _sheetUpdateReceiver = null;

            base.OnDetach();
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            if (WizardActivity != null)
            {
                // Group 0 and order 1; ShowAsActionAlways keeps the icon in the action bar rather
                // than in the overflow menu.
                IMenuItem saveMenuItem = menu.Add(0, MenuItemIdSave, 1, "Save");
                saveMenuItem.SetIcon(ContextCompat.GetDrawable(Context, Resource.Drawable.ic_save));
                MenuItemCompat.SetShowAsAction(saveMenuItem, MenuItemCompat.ShowAsActionAlways);
            }

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == MenuItemIdSave)
            {
                // Returns true even without a wizard host, so the tap counts as handled and is not
                // passed further.
                WizardActivity?.OnSaveClicked();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private void SetFields(List<AddSheetField> fields)
        {
            // A new adapter replaces the old one, so every row is recreated; the adapter keeps
            // this list reference, not a copy of its items.
            _adapter = new SummaryRecyclerAdapter(this, fields);
                
            _rvSummary.SetAdapter(_adapter);
        }

        private void ReloadSummary()
        {
            // Rows read their values from CallbackParent when bound, so rebinding is enough to
            // show sheet changes; nothing happens before the first adapter exists.
            _adapter?.NotifyDataSetChanged();
        }

        private void OnFieldsUpdated()
        {
            SetFields(CallbackParent.SummaryFields);
        }

        private class SummaryRecyclerAdapter : RecyclerView.Adapter
        {
            private List<AddSheetField> _fields;
            private SheetSummaryFragment _fragment;

            /// <summary>
            /// The row count follows the list the adapter holds, at the time of each layout pass.
            /// </summary>
            public override int ItemCount => _fields.Count;

            public SummaryRecyclerAdapter(SheetSummaryFragment fragment, List<AddSheetField> fields)
            {
                _fragment = fragment;
                _fields = fields;
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // OnCreateViewHolder only makes DefaultPropertyValueViewHolder, so this cast holds
                // for every row.
                DefaultPropertyValueViewHolder viewHolder = holder as DefaultPropertyValueViewHolder;

                // Each field type picks one label and value pair from ICallback; a type not listed
                // in the switch is not bound here.
                switch (_fields[position].FieldType)
                {
                    case AddSheetField.Type.Date:
                        InitDateViewHolder(viewHolder);
                        break;
                    case AddSheetField.Type.DisplayName:
                        InitDisplayNameViewHolder(viewHolder);
                        break;
                    case AddSheetField.Type.Location:
                        InitLocationViewHolder(viewHolder);
                        break;
                    case AddSheetField.Type.LocationOwner:
                        InitLocationOwnerViewHolder(viewHolder);
                        break;
                    case AddSheetField.Type.Trial:
                        InitTrialViewHolder(viewHolder);
                        break;
                    case AddSheetField.Type.Description:
                        InitDescriptionViewHolder(viewHolder);
                        break;

                }
            }

            private void InitDateViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                // The label and the date are both null when the fragment or its callback is
                // missing.
                string label = _fragment?.CallbackParent?.DateLabelText;

                DateTime? dateTime = _fragment?.CallbackParent?.SheetDate;
                // An unset date shows as an empty string; a set date shows as its locale-formatted
                // date string.
                string value = string.Empty;

                if (dateTime.HasValue)
                {
                    value = dateTime.Value.ToLocaleFormattedDateString();
                }

                viewHolder.BindViewHolder(label, value);
            }

            private void InitDisplayNameViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                string label = _fragment?.CallbackParent?.SheetNameLabelText;
                string value = _fragment?.CallbackParent?.SheetDisplayName;

                viewHolder.BindViewHolder(label, value);
            }

            private void InitDescriptionViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                // Unlike the other rows, the description label comes from SheetDescriptionText
                // rather than a LabelText property.
                string label = _fragment?.CallbackParent?.SheetDescriptionText;
                string value = _fragment?.CallbackParent?.SheetDescription;

                viewHolder.BindViewHolder(label, value);
            }

            private void InitLocationViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                string label = _fragment?.CallbackParent?.LocationLabelText;
                string value = _fragment?.CallbackParent?.LocationName;

                viewHolder.BindViewHolder(label, value);
            }

            private void InitLocationOwnerViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                string label = _fragment?.CallbackParent?.LocationOwnerLabelText;
                string value = _fragment?.CallbackParent?.LocationOwnerName;

                viewHolder.BindViewHolder(label, value);
            }

            private void InitTrialViewHolder(DefaultPropertyValueViewHolder viewHolder)
            {
                string label = _fragment?.CallbackParent?.TrialLabelText;
                string value = _fragment?.CallbackParent?.TrialDisplayString;

                viewHolder.BindViewHolder(label, value);
            }

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                // Inflated without attaching to the parent, because the RecyclerView adds the row
                // view itself.
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.DefaultPropertyValueRecyclerViewItem, parent, false);
                var viewHolder = new DefaultPropertyValueViewHolder(view);
                view.Tag = viewHolder;

                return viewHolder;
            }
        }

        /// <summary>
        /// Rebuilds the adapter whenever the summary fields broadcast arrives.
        /// </summary>
        private class FieldsUpdateReceiver: BroadcastReceiver
        {
            private SheetSummaryFragment _fragment;

            public FieldsUpdateReceiver(SheetSummaryFragment fragment)
            {
                _fragment = fragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _fragment.OnFieldsUpdated();
            }
        }

        /// <summary>
        /// Rebinds the existing rows on the sheet-updated broadcast without replacing the adapter.
        /// </summary>
        private class SheetUpdateReceiver: BroadcastReceiver
        {
            private SheetSummaryFragment _fragment;

            public SheetUpdateReceiver(SheetSummaryFragment fragment)
            {
                _fragment = fragment;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                _fragment.ReloadSummary();
            }
        }

        /// <summary>
        /// Contract the host Context implements: each pair of properties supplies one row's label
        /// and value, and SummaryFields gives the rows and their order.
        /// </summary>
        public interface ICallback
        {
            string DateLabelText { get; }
            DateTime? SheetDate { get; }
            string SheetNameLabelText { get; }
            string SheetDisplayName { get; }
            string SheetDescriptionText { get; }
            string SheetDescription { get; }
            string LocationLabelText { get; }
            string LocationName { get; }
            string LocationOwnerLabelText { get; }
            string LocationOwnerName { get; }
            string TrialLabelText { get; }
            string TrialDisplayString { get; }
            List<AddSheetField> SummaryFields { get; }
        }
    }
}
