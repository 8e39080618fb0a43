/*
 * Builds a sheet list row entirely in code. The row is a white frame holding a clickable
 * horizontal strip, which contains a hidden checkbox, a column with name and description, and a
 * "to sync" label, with a divider line pinned to the bottom. Constructors called from managed code
 * run InitializeView, while the JNI handle constructor reuses children that already exist by
 * looking them up by index, in the order InitializeView adds them. Callers reach the child views
 * through the read-only properties. They attach click, long-click and tag data to the strip
 * through the Set methods, which also stamp the sheet id into each view's ContentDescription.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters.Sheets;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.Core.Content;
using Object = Java.Lang.Object;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    public class SheetCardViewItem : FrameLayout
    {
        private LinearLayout _llSheet;
        private CheckBox _ckbSheetSelected;
        private TextView _txtSheetDisplayName;
        private TextView _txtSheetDescription;
        private TextView _txtToSync;
        private LinearLayout _llSeperator;

        /// <summary>
        /// Selects the margin set in InitializeView; only the first constructor assigns it, so rows
        /// built with attrs or from a JNI handle keep the default false.
        /// </summary>
        private bool _isInGroupedList;

        //We must know what the parent of this item is 
        //because the available, selected, offoine sheets are wrapped up in a linear group layout
        //and their layout is defined as such
        //Having the individual positioning inside the CardviewItem, interfers with the positioning we set on it
        //So this bool enables retriveing the correct positioning on the item itself to get a proper spacing between the items

        public TextView SheetDipslayNameTextView
        {
            get { return _txtSheetDisplayName; }
        }
        public TextView SheetDescriptionTextView
        {
            get { return _txtSheetDescription; }
        }
        public TextView ToSyncLabel
        {
            get { return _txtToSync; }
        }
        public CheckBox SheetSelectedCheckBox
        {
            get { return _ckbSheetSelected; }
        }
        public LinearLayout SeperatorLine
        {
            get { return _llSeperator; }
        }

        /// <summary>
        /// isInGroupedList must be stored before InitializeView runs, because the margins are
        /// chosen while the views are built.
        /// </summary>
        public SheetCardViewItem(Context context, bool isInGroupedList = true) : base(context)
        {
            _isInGroupedList = isInGroupedList;
            InitializeView();
        }

        public SheetCardViewItem(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeView();
        }

        public SheetCardViewItem(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            InitializeView();
        }

        public SheetCardViewItem(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            InitializeView();
        }

        /// <summary>
        /// Runs when an existing Java view gets a new managed peer; if the Java side already has
        /// children, building them again would add a second row, so the fields are rebound to the
        /// existing ones instead.
        /// </summary>
        protected SheetCardViewItem(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            if (ChildCount == 0)
                InitializeView();
            else
                BindExistingViews();
        }

        /// <summary>
        /// Walks the hierarchy InitializeView builds. Child 0 of this frame is the RelativeLayout,
        /// whose child 0 is the strip and child 1 the divider. Inside the strip, child 0 is the
        /// checkbox, child 1 the text column (name, then description) and child 2 the to-sync
        /// label. Reordering the AddView calls in InitializeView breaks these casts.
        /// </summary>
        private void BindExistingViews()
        {
            ViewGroup parent = GetChildAt(0).JavaCast<ViewGroup>();
            _llSheet = parent.GetChildAt(0).JavaCast<LinearLayout>();
            _llSeperator = parent.GetChildAt(1).JavaCast<LinearLayout>();
            _ckbSheetSelected = _llSheet.GetChildAt(0).JavaCast<CheckBox>();
            ViewGroup llSheetTextContainer = _llSheet.GetChildAt(1).JavaCast<ViewGroup>();
            _txtSheetDisplayName = llSheetTextContainer.GetChildAt(0).JavaCast<TextView>();
            _txtSheetDescription = llSheetTextContainer.GetChildAt(1).JavaCast<TextView>();
            _txtToSync = _llSheet.GetChildAt(2).JavaCast<TextView>();
        }

        private void InitializeView()
        {
            /* Creating from code - saves the OnMeasure needed if loading from layout (Xml or code) and makes it render as guaranteed*/
            RelativeLayout parent = new RelativeLayout(Context);
            // Each layout parameter object is assigned after AddView, replacing the defaults the
            // parent gave the child.
            LayoutParams parentLayoutParams = new
                LayoutParams(LayoutParams.MatchParent, (int)DpConverter.DpToPixels(56));
            ((View)parent).SetBackgroundColor(Color.White);
            AddView(parent);
            parent.LayoutParameters = parentLayoutParams;
            //------------

            _llSheet = new LinearLayout(Context);
            // 55 against the frame's 56 and pinned to the top, leaving room for the divider of
            // height 1 pinned to the bottom.
            RelativeLayout.LayoutParams layoutParamsSheet = new
                RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)DpConverter.DpToPixels(55));

            layoutParamsSheet.SetMargins((int)DpConverter.DpToPixels(8), 0, (int)DpConverter.DpToPixels(8), 0);

            layoutParamsSheet.AddRule(LayoutRules.AlignParentTop);

            _llSheet.Orientation = Orientation.Horizontal;
            _llSheet.Focusable = false;
            _llSheet.FocusableInTouchMode = false;
            // The strip, not the frame, is the touch target: SetOnSheetClickListener and
            // SetOnSheetLongClickListener attach to it, and its Tag carries the ClickableViewTag.
            _llSheet.Clickable = true;
            _llSheet.LongClickable = true;
            _llSheet.DescendantFocusability = DescendantFocusability.AfterDescendants;
            _llSheet.Background = ContextCompat.GetDrawable(Context, Resource.Drawable.item_background_selector_subitem);
            ((ViewGroup)parent).AddView(_llSheet);
            _llSheet.LayoutParameters = layoutParamsSheet;


            _ckbSheetSelected = new CheckBox(Context);
            LinearLayout.LayoutParams layoutParamsCheckBox = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            layoutParamsCheckBox.Gravity = GravityFlags.CenterVertical;
            ((ViewGroup)_llSheet).AddView(_ckbSheetSelected);
            _ckbSheetSelected.LayoutParameters = layoutParamsCheckBox;
            // Hidden and not clickable by default; callers show it through SheetSelectedCheckBox,
            // and taps on it reach the strip instead.
            _ckbSheetSelected.Visibility = ViewStates.Gone;
            _ckbSheetSelected.Focusable = false;
            _ckbSheetSelected.FocusableInTouchMode = false;
            _ckbSheetSelected.Clickable = false;



            LinearLayout llSheetTextContainer = new LinearLayout(Context);
            // Zero width with weight 1 makes the text column take whatever width the checkbox and
            // the to-sync label leave.
            LinearLayout.LayoutParams layoutParamsTextContainer = new LinearLayout.LayoutParams(0, LinearLayout.LayoutParams.WrapContent);
            layoutParamsTextContainer.Weight = 1;
            layoutParamsTextContainer.Gravity = GravityFlags.Center;

            // Grouped rows get only a right margin here; ungrouped rows get margins on both sides
            // here, plus a right margin on the to-sync label further down.
            if (_isInGroupedList)
            {
                //We want to reset the margins of the textview for this layout to fit within the maximum length of the Card View
                layoutParamsTextContainer.SetMargins(0, 0, (int)DpConverter.DpToPixels(8), 0);
            }
            else
            {
                //We want to reset the margins of the textview for this layout to fit within the maximum length of the Card View
                layoutParamsTextContainer.SetMargins((int)DpConverter.DpToPixels(8), 0, (int)DpConverter.DpToPixels(8), 0);
            }

            llSheetTextContainer.Orientation = Orientation.Vertical;
            ((ViewGroup)_llSheet).AddView(llSheetTextContainer);
            llSheetTextContainer.LayoutParameters = layoutParamsTextContainer;

            _txtSheetDisplayName = new TextView(Context, null, Resource.Style.button, Resource.Style.button_clear_background);
            LinearLayout.LayoutParams layoutParamsSheetDisplayName = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            _txtSheetDisplayName.SetSingleLine(true);
            _txtSheetDisplayName.DuplicateParentStateEnabled = false;
            _txtSheetDisplayName.Focusable = false;
            _txtSheetDisplayName.FocusableInTouchMode = false;
            _txtSheetDisplayName.Clickable = false;
            // A single line with an end ellipsis keeps long names from growing the fixed-height
            // strip.
            _txtSheetDisplayName.Ellipsize = TextUtils.TruncateAt.End;
            ((ViewGroup)llSheetTextContainer).AddView(_txtSheetDisplayName);
            _txtSheetDisplayName.LayoutParameters = layoutParamsSheetDisplayName;

            _txtSheetDescription = new TextView(Context, null, Resource.Style.description, Resource.Style.description);
            LinearLayout.LayoutParams layoutParamsSheetDescription = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            _txtSheetDescription.SetSingleLine(true);
            _txtSheetDescription.DuplicateParentStateEnabled = false;
            ((ViewGroup)llSheetTextContainer).AddView(_txtSheetDescription);
            _txtSheetDescription.LayoutParameters = layoutParamsSheetDescription;

            _txtToSync = new TextView(Context);
            LinearLayout.LayoutParams layoutParamsToSync = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            layoutParamsToSync.Gravity = GravityFlags.CenterVertical;
            if (!_isInGroupedList)
            {
                //We want to reset the margins of the textview for this layout to fit within the maximum length of the Card View
                layoutParamsToSync.SetMargins(0, 0, (int)DpConverter.DpToPixels(8), 0);
            }
            // The label text is fixed; whether it is shown is left to callers through ToSyncLabel.
            _txtToSync.Text = "to sync";
            _txtToSync.SetTextColor(new Color(ContextCompat.GetColor(Context, Resource.Color.not_synced_orange)));
            _txtToSync.SetBackgroundColor(Color.Transparent);
            _txtToSync.SetTextSize(ComplexUnitType.Sp, 14);
            _txtToSync.SetPadding((int)DpConverter.DpToPixels(5), (int)DpConverter.DpToPixels(2),
                (int)DpConverter.DpToPixels(5), (int)DpConverter.DpToPixels(2));
            ((ViewGroup)_llSheet).AddView(_txtToSync);
            _txtToSync.LayoutParameters = layoutParamsToSync;

            _llSeperator = new LinearLayout(Context);
            RelativeLayout.LayoutParams layoutParamsSeperator = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, (int)DpConverter.DpToPixels(1));
            layoutParamsSeperator.AddRule(LayoutRules.AlignParentBottom);
            _llSeperator.SetBackgroundResource(Resource.Drawable.sheetlist_divider);
            ((ViewGroup)parent).AddView(_llSeperator);
            _llSeperator.LayoutParameters = layoutParamsSeperator;

            // Only the managed peers are released here, and each view stays attached in the Java
            // hierarchy. The frame and the text column need no field because nothing reads them
            // after construction, and BindExistingViews finds them by index.
            parent.Dispose();
            llSheetTextContainer.Dispose();
            parentLayoutParams.Dispose();
            layoutParamsSheet.Dispose();
            layoutParamsCheckBox.Dispose();
            layoutParamsTextContainer.Dispose();
            layoutParamsSheetDisplayName.Dispose();
            layoutParamsSheetDescription.Dispose();
            layoutParamsToSync.Dispose();
            layoutParamsSeperator.Dispose();
        }

        public void SetOnSheetClickListener(IOnClickListener onClickListener)
        {
            _llSheet.SetOnClickListener(onClickListener);
        }

        /// <summary>
        /// The tag's Id becomes part of each ContentDescription; for example, Id "42" gives
        /// "sheetRow-42" on the strip and "toSyncLabel-42" on the label.
        /// </summary>
        public void SetClickableViewTag(ClickableViewTag viewTag)
        {
            _llSheet.Tag = viewTag;
            var sheetId = viewTag.Id;
            SetSheetIdInContentDescription(sheetId);
        }
        public void SetOnSheetLongClickListener(IOnLongClickListener onLongClickListener)
        {
            _llSheet.SetOnLongClickListener(onLongClickListener);
        }

        private void SetSheetIdInContentDescription(string sheetId)
        {
            _txtSheetDisplayName.ContentDescription = $"sheetDisplayNameTextView-{sheetId}";
            _txtSheetDescription.ContentDescription = $"sheetDescriptionTextView-{sheetId}";
            _llSheet.ContentDescription = $"sheetRow-{sheetId}";
            _txtToSync.ContentDescription = $"toSyncLabel-{sheetId}";
        }

        /// <summary>
        /// Releases the managed peers of the child views held in fields before the base release;
        /// the frame and the text column were already released in InitializeView.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _llSheet.Dispose();
            _txtToSync.Dispose();
            _llSeperator.Dispose();
            _ckbSheetSelected.Dispose();
            _txtSheetDescription.Dispose();
            _txtSheetDisplayName.Dispose();
            base.Dispose(disposing);
        }
    }
}
