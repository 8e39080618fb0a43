using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using FFImageLoading;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
    /// <summary>
    /// One photo over the whole screen, opened from a property's thumbnails through the
    /// presenter's ShowFullScreenImage. The screen deletes nothing itself: Delete hands the photo
    /// id back to the caller (PropertyAdditionalPhotos.ActionDeletePhoto with ExtrasPhotoId),
    /// whose presenter deletes the photo and its files. Closing it any other way sets no result,
    /// so the caller gets Canceled and null data and ignores it.
    /// </summary>
    [Activity(Label = "Photo",
        Theme = "@style/ObsApi",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class FullscreenPhotoActivity : AppCompatActivity
    {
        private const string ParameterPhotoId = "ParameterPhotoId";
        private const string ParameterPhotoPath = "ParameterPhotoPath";
        private const string ParameterDeleteAllowed = "ParameterDeleteAllowed";

        private const int MenuItemIdDelete = 2023;

        private ImageView _imgPhoto;

        private string PhotoId => Intent.GetStringExtra(ParameterPhotoId);

        private string PhotoPath => Intent.GetStringExtra(ParameterPhotoPath);

        /// <summary>
        /// The presenter decided this from the user's rights on the property and photo; without
        /// it the screen only shows the photo.
        /// </summary>
        private bool DeleteAllowed => Intent.GetBooleanExtra(ParameterDeleteAllowed, false);

        public static Intent CreateIntent(Context context, string photoId, string photoPath, bool deleteAllowed)
        {
            var intent = new Intent(context, typeof(FullscreenPhotoActivity));
            intent.PutExtra(ParameterPhotoId, photoId);
            intent.PutExtra(ParameterPhotoPath, photoPath);
            intent.PutExtra(ParameterDeleteAllowed, deleteAllowed);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.FullscreenPhotoActivityView);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            _imgPhoto = FindViewById<ImageView>(Resource.Id.imgFullscreenPhoto);

            // Loaded through the image service as the thumbnails are, from the file the caller's
            // picture utility named.
            ImageService.Instance.LoadFile(PhotoPath).Into(_imgPhoto);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            if (DeleteAllowed)
            {
                var menuItem = menu.Add(0, MenuItemIdDelete, 0, "Delete");
                menuItem.SetShowAsAction(ShowAsAction.Always);
            }

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case MenuItemIdDelete:
                    DeletePhoto();
                    return true;
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// The callers read only the result intent's action and extra, not the result code.
        /// </summary>
        private void DeletePhoto()
        {
            var result = new Intent(PropertyAdditionalPhotos.ActionDeletePhoto);
            result.PutExtra(PropertyAdditionalPhotos.ExtrasPhotoId, PhotoId);
            SetResult(Result.Ok, result);
            Finish();
        }
    }
}
