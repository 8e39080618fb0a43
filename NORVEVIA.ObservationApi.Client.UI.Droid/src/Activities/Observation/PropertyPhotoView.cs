/*
 * A LinearLayout panel shows one property's photo thumbnails and lets the user take a photo or
 * pick gallery images, passing each action to the observation presenter that it reads from the
 * hosting activity on every use. The constructor inflates the layout and wires the adapter and
 * button events, and Dispose unwires them. Thumbnail taps and long presses go to the presenter,
 * and public methods such as ShowPhotoMenu and ShowConfirmDeleteDialog turn the user's dialog
 * choices into further presenter calls. CurrentItemChanged and ReloadPhotos both rebind the
 * thumbnails through InitializePhotos, and ReloadPhotos also refreshes an open property dialog.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using NORVEVIA.ObservationApi.Client.UI.Droid.CustomViews;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.RecyclerView.Widget;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Reactive;
using System.Reactive.Linq;
using FFImageLoading;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// Photo panel for one property. Its Context must be a FragmentActivity that also implements
    /// IHasObservationPresenter and IHasPictureUtility, otherwise the accessors below throw
    /// ApplicationException.
    /// </summary>
    public class PropertyPhotoView : LinearLayout, IPropertyPhotoView
    {
        private RecyclerViewNoAnimations _rvThumbnails;
        private AndroidX.RecyclerView.Widget.LinearLayoutManager _lmThumbnails;
        private ThumbnailAdapter _thumbsApdater;
        private TextView _txtReadOnlyNoPhotos;

        private ImageButton takePictureButton;
        private ImageButton addPictureFromGalleryButton;

        /// <summary>
        /// Nothing is cached here: each read asks the manager for its default context again, so a
        /// changed setting is seen on the next access.
        /// </summary>
        private ObservationApiContext ObservationApiContext { get { return ObservationApiContextManager.Instance.GetDefaultContext(); } }

        /// <summary>
        /// The getter looks at Context on every call, so each use of the presenter can throw if the
        /// host lacks IHasObservationPresenter.
        /// </summary>
        protected IObservationPresenterBase ObservationPresenter
        {
            get
            {
                var observationPresenter = Context as IHasObservationPresenter;
                return observationPresenter != null
                    ? observationPresenter.ObservationPresenterBase
                    : throw new ApplicationException("PropertyPhotoFragment should be used inside an activity that implements IHasObservationPresenter");
            }
        }

        public IPictureUtility PictureUtility
        {
            get
            {
                var pictureUtilityHaser = Context as IHasPictureUtility;
                return pictureUtilityHaser != null
                    ? pictureUtilityHaser.PictureUtility
                    : throw new ApplicationException("PropertyPhotoFragment should be used inside an activity that implements IHasPictureUtility");
            }
        }

        public string UserId { get; private set; }
        public string SheetId { get; private set; }

        public string PropertyId { get; private set; }

        public string PropertyValueGroupId { get; private set; }

        public bool IsReadOnly { get; private set; }

        /// <summary>
        /// ShowConfirmDeleteDialog and every method that marshals to the UI thread reach the
        /// activity through this getter, so they throw when Context is not a FragmentActivity.
        /// </summary>
        private FragmentActivity Activity
        {
            get
            {
                var activity = Context as FragmentActivity;
                if (activity == null)
                    throw new ApplicationException("PropertyPhotoView's Context should of type FragmentActivity");
                return activity;
            }
        }

        public PropertyPhotoView(FragmentActivity activity, string userId, string sheetId, string propertyId,
            string propertyValueGroupId, bool isReadOnly)
            : base(activity)
        {

            // These are set before inflating because the read-only check at the end of the
            // constructor reads IsReadOnly.
            this.UserId = userId;
            this.SheetId = sheetId;
            this.PropertyId = propertyId;
            this.PropertyValueGroupId = propertyValueGroupId;
            this.IsReadOnly = isReadOnly;

            // Attaching to this inflates the layout straight into the LinearLayout, so the
            // returned view is this view itself.
            var view = LayoutInflater.From(Context).Inflate(Resource.Layout.PropertyPhotoView, this, true);

            _rvThumbnails = view.FindViewById<RecyclerViewNoAnimations>(Resource.Id.rvThumbnails);
            // A LinearLayoutManager built from a Context alone lays the thumbnails out vertically.
            _lmThumbnails = new AndroidX.RecyclerView.Widget.LinearLayoutManager(Context);
            _rvThumbnails.SetLayoutManager(_lmThumbnails);
            // The adapter starts empty, so the list shows nothing until CurrentItemChanged or
            // ReloadPhotos binds photos.
            _thumbsApdater = new ThumbnailAdapter();
            _thumbsApdater.ThumbnailClick += ThumbsApdaterOnThumbnailClick;
            _thumbsApdater.ThumbnailLongPress += ThumbsApdaterOnThumbnailLongPress;
            _rvThumbnails.SetAdapter(_thumbsApdater);
            // Image loading is paused while the thumbnail list is dragged and resumed when it goes
            // idle, to keep scrolling smooth.
            _rvThumbnails.AddOnScrollListener(new ImageRecyclerViewScrollListener());

            _txtReadOnlyNoPhotos = view.FindViewById<TextView>(Resource.Id.txtNoPhotos);

            takePictureButton = view.FindViewById<ImageButton>(Resource.Id.btnTakePicture);
            this.takePictureButton.Click += TakePictureButton_Click;

            addPictureFromGalleryButton = view.FindViewById<ImageButton>(Resource.Id.btnAddPicture);
            this.addPictureFromGalleryButton.Click += AddPictureFromGalleryButton_Click;


            // Read-only panels hide the take and pick buttons, although their click handlers stay
            // attached.
            if (this.IsReadOnly)
            {
                view.FindViewById(Resource.Id.rlAddPhotoButtons).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Handlers are detached so that the adapter and the buttons hold no reference back to this
        /// view after it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The null checks let Dispose run even if construction stopped before these fields
                // were assigned.
                if(_thumbsApdater != null)
                {
                    _thumbsApdater.ThumbnailClick -= ThumbsApdaterOnThumbnailClick;
                    _thumbsApdater.ThumbnailLongPress -= ThumbsApdaterOnThumbnailLongPress;
                }

                if(takePictureButton != null)
                {
                    takePictureButton.Click -= TakePictureButton_Click;
                }

                if(addPictureFromGalleryButton != null)
                {
                    addPictureFromGalleryButton.Click -= AddPictureFromGalleryButton_Click;
                }
            }

            // Base disposal runs last, after the handlers are detached, whether or not disposing
            // is true.
            base.Dispose(disposing);
        }

        /// <summary>
        /// The compression flag is read from the default context on each call.
        /// </summary>
        private bool CompressPhotos()
        {
            return ObservationApiContext.Settings.CompressImages;
        }

        /// <summary>
        /// Gallery picking only happens with the Android picture utility; with any other
        /// implementation the click does nothing.
        /// </summary>
        private void AddPictureFromGalleryButton_Click(object sender, EventArgs e)
        {
            var pu = this.PictureUtility as AndroidPictureUtility;
            if (pu != null)
            {
                // Each picked id creates a photo. Finally runs OnAfterPictureTaken on completion,
                // on error or on cancel alike.
                pu.ChoosePicturesFromGallery(ObservationPresenter.CurrentItemId,
                        this.PropertyId, this.PropertyValueGroupId)
                    .Do(id => ObservationPresenter.CreatePhoto(id))
                    .Finally(() => ObservationPresenter.OnAfterPictureTaken())
                    .Subscribe(_ => { }, ex => { });
            }
        }

        private void TakePictureButton_Click(object sender, EventArgs e)
        {
            // The presenter is captured once so the callbacks do not go back through Context after
            // the view may have been detached.
            var presenter = this.ObservationPresenter;

            // Subscribe starts the chain. Its empty error handler makes a failed capture end the
            // sequence quietly, and Finally still calls OnAfterPictureTaken on the captured
            // presenter.
            PictureUtility.TakePicture(ObservationPresenter.CurrentItemId,
                    this.PropertyId, this.PropertyValueGroupId)
                .Do(id => presenter.CreatePhoto(id))
                .Finally(() => presenter.OnAfterPictureTaken())
                .Subscribe(_ => { }, ex => { });
        }

        void ThumbsApdaterOnThumbnailLongPress(Photo photo)
        {
            // Only the photo id is passed, and this view is passed with it so that the presenter
            // can call back into it, for example through ShowPhotoMenu.
            this.ObservationPresenter.OnThumbnailLongPress(this, photo.PhotoId);
        }

        void ThumbsApdaterOnThumbnailClick(Photo photo)
        {
            // The whole Photo goes to the presenter together with this view and the picture
            // utility, so the presenter can resolve paths or call view methods such as
            // OpenFullscreenPhoto.
            this.ObservationPresenter.OnPhotoThumbnailClicked(photo, this, this.PictureUtility);
        }

        /// <summary>
        /// Rebinds the thumbnails for the current item. The text view serves both as the read-only
        /// "no photos" notice and as a marker that compression is off.
        /// </summary>
        private void InitializePhotos()
        {
            // The adapter must receive the new groups before the ItemCount check below, or the
            // check would use the previous item's photos.
            var photos = this.ObservationPresenter.GetPhotosGroupedByDayForProperty(this.PropertyId);
            _thumbsApdater.PhotosGroupedPerDay = photos;

            // The no-photos text appears only when the list is empty and the panel is read-only;
            // otherwise the compression setting decides what the text shows.
            if (!(_thumbsApdater.ItemCount > 0) && this.IsReadOnly)
            {
                _txtReadOnlyNoPhotos.Visibility = ViewStates.Visible;
                _txtReadOnlyNoPhotos.Text = this.ObservationPresenter.ReadOnlyNoPhotosText;
            }
            else
            {

                // Worked cases: a read-only panel with zero items shows the presenter's notice. An
                // editable panel with compression off and a MinPropertyViewWidth of 120 shows "No
                // Compress.", and at 130 it shows "No Compression", because the comparison is
                // strict.
                if (!ObservationApiContextManager.Instance.GetDefaultContext().Settings.CompressImages)
                {
                    _txtReadOnlyNoPhotos.Visibility = ViewStates.Visible;
                    // Narrow property views get the shorter wording so it fits.
                    if (ObservationApiContextManager.Instance.GetDefaultContext().Settings.MinPropertyViewWidth < 130)
                    {
                        _txtReadOnlyNoPhotos.Text = "No Compress.";
                    }
                    else
                    {
                        _txtReadOnlyNoPhotos.Text = "No Compression";
                    }


                }
                else
                {
                    // With compression on, the text is hidden. This covers editable panels and
                    // read-only panels that have photos.
                    if (_txtReadOnlyNoPhotos.Visibility == ViewStates.Visible)
                        _txtReadOnlyNoPhotos.Visibility = ViewStates.Gone;
                }
            }

        }

        /// <summary>
        /// Unlike ReloadPhotos, this touches views directly, so it must be called on the UI thread.
        /// </summary>
        public void CurrentItemChanged()
        {
            InitializePhotos();
        }

        public void ShowPhotoMenu(string photoId)
        {
            // The menu has a single entry, so the click handler ignores which index was chosen and
            // always starts the delete flow.
            var items = new string[] { "Delete" };

            // This dialog is not posted through RunOnUiThread, so the caller must already be on
            // the UI thread.
            new AlertDialog.Builder(this.Context)
                .SetTitle("Photo")
                .SetItems(items, (o, args) => this.ObservationPresenter.DeletePhotoMenuItemClicked(this, photoId))
                .Show();
        }

        public void ShowErrorDialog(string title, string message, string buttonText)
        {
            // Posting through RunOnUiThread lets the presenter call this from a background thread,
            // for example from an observable callback.
            Activity.RunOnUiThread(() =>
            {
                new AlertDialog.Builder(this.Context)
                    .SetTitle(title)
                    .SetMessage(message)
                    .SetPositiveButton(buttonText, (sender, args) => { })
                    .Show();
            });
        }

        public void ShowConfirmDeleteDialog(string photoId, string title, string message, string positiveButtonText, string negativeButtonText)
        {
            // Choosing the positive button only now calls DeletePhoto, and the negative button
            // just closes the dialog.
            new AlertDialog.Builder(Activity)
                .SetTitle(title)
                .SetMessage(message)
                .SetPositiveButton(positiveButtonText, (sender, args) => { this.ObservationPresenter.DeletePhoto(this, this.PictureUtility, photoId); })
                .SetNegativeButton(negativeButtonText, (sender, args) => { })
                .Show();
        }

        public void ShowToastMessage(string message)
        {
            // The toast is posted to the UI thread for the same reason as the error dialog.
            Activity.RunOnUiThread(() =>
            {
                 Toast.MakeText(this.Context, message, ToastLength.Short).Show();
            });
        }

        public void SetDownloadingPhotoId(string photoId)
        {
            Activity.RunOnUiThread(() =>
            {
                // The assignment runs on the UI thread because the adapter drives visible list
                // items.
                _thumbsApdater.DownloadingPhotoId = photoId;
            });
        }

        /// <summary>
        /// After reloading, an open property dialog is told to refresh its has-photo indicator.
        /// </summary>
        public void ReloadPhotos()
        {
            Activity.RunOnUiThread(() => {
                this.InitializePhotos();

                // Only a fragment added with the tag "PropertyDialog" and of type
                // PropertyDialogFragment is found; otherwise nothing else happens after the
                // rebind.
                var dialogFragment =
                    Activity.SupportFragmentManager.FindFragmentByTag("PropertyDialog") as PropertyDialogFragment;
                if (dialogFragment != null)
                {
                    dialogFragment.UpdateHasPhotoIndicator();
                }
            });
        }

        public void OpenFullscreenPhoto(Photo photo)
        {
            // The picture utility resolves the local path, and the presenter decides how to show
            // the image full screen.
            var photoPath = PictureUtility.GetPhotoPath(photo);

            ObservationPresenter.ShowFullScreenImage(PropertyId, photo.PhotoId, photoPath);
        }

        class ImageRecyclerViewScrollListener : RecyclerView.OnScrollListener
        {
            public override void OnScrollStateChanged(RecyclerView recyclerView, int newState)
            {
                base.OnScrollStateChanged(recyclerView, newState);

                // Only idle and dragging change the flag. A fling passes through dragging, which
                // pauses loading, then settling, which leaves it paused, and loading resumes only
                // at idle.
                switch (newState)
                {
                    case RecyclerView.ScrollStateIdle:
                        ImageService.Instance.SetPauseWork(false);
                    break;
                    case RecyclerView.ScrollStateDragging:
                        ImageService.Instance.SetPauseWork(true);
                    break;
                }


            }


        }
    }
}
