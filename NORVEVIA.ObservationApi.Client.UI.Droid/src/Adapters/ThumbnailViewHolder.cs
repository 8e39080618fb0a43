using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using FFImageLoading;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    /// <summary>
    /// One photo thumbnail; keeps the bound photo so the adapter's click handlers can report it.
    /// </summary>
    public class ThumbnailViewHolder : RecyclerView.ViewHolder
    {
        private readonly ImageView _imgThumbnail;

        public ThumbnailViewHolder(View itemView) : base(itemView)
        {
            _imgThumbnail = itemView.FindViewById<ImageView>(Resource.Id.imgThumbnail);
        }

        public Photo Photo { get; private set; }

        /// <summary>
        /// The image is loaded through the image service, whose work PropertyPhotoView pauses while
        /// the list is dragged.
        /// </summary>
        public void BindPhoto(Photo photo)
        {
            Photo = photo;
            ImageService.Instance.LoadFile(PhotoHelper.GetPhotoPath(photo.FileName)).Into(_imgThumbnail);
        }
    }
}
