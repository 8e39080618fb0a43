/*
 * Shows Back and Next buttons with the title and description of the selected item, and passes taps
 * to the activity or other Context that hosts it. Both constructors inflate the layout and wire
 * the buttons the same way. The host calls SelectedItemChanged after each change of selection so
 * the texts come from its delegate again.
 */
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews
{
    /// <summary>
    /// Bar with previous/next buttons and the title and description of the selected item. The
    /// hosting activity implements IDelegate; the view reaches it through its Context.
    /// </summary>
    public class ObservationItemNavigationView : FrameLayout
    {
        private ImageButton _btnPrevious;
        private ImageButton _btnNext;
        private TextView _txtTitle;
        private TextView _txtDescription;

        public ObservationItemNavigationView(Context context) : base(context)
        {
            Initialize();
        }

        public ObservationItemNavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        /// <summary>
        /// The Context is cast again on each use, so a Context that does not implement IDelegate
        /// gives null here.
        /// </summary>
        private IDelegate NavigationDelegate => Context as IDelegate;

        private void Initialize()
        {
            // With attachToRoot true the layout's views become children of this frame, and the
            // returned view is the frame itself, so the lookups below search those children.
            View view = LayoutInflater.From(Context).Inflate(Resource.Layout.ObservationItemNavigationView, this, true);

            _btnPrevious = view.FindViewById<ImageButton>(Resource.Id.btnPreviousItem);
            _btnNext = view.FindViewById<ImageButton>(Resource.Id.btnNextItem);
            _txtTitle = view.FindViewById<TextView>(Resource.Id.txtItemTitle);
            _txtDescription = view.FindViewById<TextView>(Resource.Id.txtItemDescription);

            _btnPrevious.Click += PreviousOnClick;
            _btnNext.Click += NextOnClick;
        }

        /// <summary>
        /// Shows the texts the delegate gives for the item now selected.
        /// </summary>
        public void SelectedItemChanged()
        {
            // The tuple's first value is the title and its second is the description.
            var (title, description) = NavigationDelegate.ItemNavigationDisplayTexts;
            _txtTitle.Text = title;
            _txtDescription.Text = description;
        }

        /// <summary>
        /// Both buttons are switched together; the texts shown stay as they are.
        /// </summary>
        public void SetNavigationEnabled(bool enabled)
        {
            _btnPrevious.Enabled = enabled;
            _btnNext.Enabled = enabled;
        }

        private void PreviousOnClick(object sender, EventArgs e)
        {
            // Without a delegate a tap does nothing.
            NavigationDelegate?.NavigateToPreviousObservationItem();
        }

        private void NextOnClick(object sender, EventArgs e)
        {
            NavigationDelegate?.NavigateToNextObservationItem();
        }

        public interface IDelegate
        {
            void NavigateToPreviousObservationItem();

            void NavigateToNextObservationItem();

            /// <summary>
            /// Title and description of the selected item.
            /// </summary>
            (string, string) ItemNavigationDisplayTexts { get; }
        }
    }
}
