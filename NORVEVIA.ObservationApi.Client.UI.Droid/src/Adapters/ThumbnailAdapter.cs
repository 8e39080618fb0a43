/*
 * Lays out photos grouped per day as one flat RecyclerView list, with a date title row before each
 * group. Setting PhotosGroupedPerDay runs InitializeAdapter, which rebuilds the index:
 * _titlePositions holds the adapter position of each group's title, and _totalPhotosCount holds
 * the sum of the group sizes. ItemCount is the number of titles plus the number of photos. Lookups
 * in both directions between positions and photos are computed from the title positions, and title
 * text is built lazily and cached by position. Setting DownloadingPhotoId rebinds only that
 * photo's row, and thumbnail clicks and long presses are raised as events carrying the holder's
 * Photo.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities;
using NORVEVIA.ObservationApi.Client.UI.Droid.Adapters;
using System.Linq;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Adapters
{
    class ThumbnailAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// One inner list per day, in display order; each inner list must hold at least one photo
        /// for its title to be built.
        /// </summary>
        private List<List<Photo>> _photosGroupedPerDay;

        private List<int> _titlePositions;
        /// <summary>
        /// Title text cached by adapter position; InitializeAdapter clears it together with the
        /// positions, since positions shift when the groups change.
        /// </summary>
        private Dictionary<int, string> _titles;
        private int _totalPhotosCount;
        private string _downloadingPhotoId;

        private const int ViewTypeThumbnail = 1;
        private const int ViewTypeTitle = 2;

        public delegate void OnThumbnailClick(Photo photo);
        public delegate void OnThumbnailLongPress(Photo photo);
        public event OnThumbnailClick ThumbnailClick;
        public event OnThumbnailLongPress ThumbnailLongPress;

        public string DownloadingPhotoId
        {
            get { return _downloadingPhotoId; }
            // A null id only clears the field. A non-null id must belong to a photo in the current
            // groups for its position to be found.
            set
            {
                _downloadingPhotoId = value;
                if (_downloadingPhotoId != null)
                    RefreshDownloadingView();
            }
        }

        public List<List<Photo>> PhotosGroupedPerDay
        {
            get { return _photosGroupedPerDay; }
            // The index is rebuilt before NotifyDataSetChanged because the RecyclerView reads
            // ItemCount and view types during the refresh. The value must not be null, since
            // InitializeAdapter reads its Count.
            set
            {
                _photosGroupedPerDay = value;
                InitializeAdapter();
                NotifyDataSetChanged();
            }
        }


        public ThumbnailAdapter()
        {
            _photosGroupedPerDay = new List<List<Photo>>();
            InitializeAdapter();
        }


        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch (viewType)
            {
                case ViewTypeThumbnail:
                    var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoThumbnailView, parent, false);
                    var vh = new ThumbnailViewHolder(itemView);
                    // The holder is stored in Tag so the click handlers can get the bound Photo
                    // from the clicked view.
                    itemView.Tag = vh;
                    itemView.Click+=ThumbnailViewOnClick;
                    itemView.LongClick+=ThumbnailViewOnLongClick;
                    return vh;
                case ViewTypeTitle:
                    return new PhotoTitleViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PhotoThumbnailTitleView, parent, false));
            }

            return null;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewType = GetItemViewType(position);

            switch (viewType)
            {
                case ViewTypeThumbnail:
                    var photo = GetPhotoForAdapterPosition(position);
                    (holder as ThumbnailViewHolder).BindPhoto(photo);
                    break;
                case ViewTypeTitle:
                    (holder as PhotoTitleViewHolder).SetTitle(GetTitleForPosition(position));
                    break;
            }
        }  

        private void InitializeAdapter()
        {
            _titles = new Dictionary<int, string>();
            _titlePositions = new List<int>();
            _totalPhotosCount = 0;
            // With no groups there are no titles, and ItemCount is 0.
            if (_photosGroupedPerDay.Count > 0)
                CalculateTitlePositions();
        }

        private void RefreshDownloadingView()
        {
            var downloadingPhotoPosition = GetPositonForPhoto(_downloadingPhotoId);
            NotifyItemChanged(downloadingPhotoPosition);
        }

        /// <summary>
        /// Each title sits one position after the previous group's last photo. For groups of 3 and
        /// 2 photos, titles land at 0 and 4 (3 + 1 + 0), photos take positions 1-3 and 5-6, and
        /// ItemCount is 2 + 5 = 7. No title is added after the last group.
        /// </summary>
        private void CalculateTitlePositions()
        {
            var titlePositions = new List<int>();
            titlePositions.Add(0);
            int currentTitlePosition = 0;
            int photosCount = 0;

            for (int i = 0; i < _photosGroupedPerDay.Count; i++)
            {
                var photosForThisDay = _photosGroupedPerDay[i];
                photosCount += photosForThisDay.Count;
                if (i != _photosGroupedPerDay.Count - 1)
                {
                    currentTitlePosition = photosForThisDay.Count + 1 + currentTitlePosition;
                    titlePositions.Add(currentTitlePosition);
                }
            }
            _titlePositions = titlePositions;
            _totalPhotosCount = photosCount;
        }

        private Photo GetPhotoForAdapterPosition(int position)
        {
            // Finds the nearest title before this position; its index in _titlePositions is the
            // group index. With titles at 0 and 4, position 5 gives title 4, group 1 and photo 5 -
            // 4 - 1 = 0.
            var lastTitlePosition = _titlePositions.Last(p => p < position);
            var titlePositionIndex = _titlePositions.IndexOf(lastTitlePosition);
            var photoIndex = position - lastTitlePosition - 1;

            var photo = _photosGroupedPerDay[titlePositionIndex][photoIndex];
            return photo;
        }

        private int GetPositonForPhoto(string photoId)
        {
            // Inverse of GetPhotoForAdapterPosition. With titles at 0 and 4, the second photo of
            // group 1 is at position 4 + 1 + 1 = 6.
            var photoGroupIndex = _photosGroupedPerDay.FindIndex(d => d.Any(p => p.PhotoId == photoId));
            int titlePosition = _titlePositions[photoGroupIndex];
            var photoIndex = _photosGroupedPerDay[photoGroupIndex].FindIndex(p => p.PhotoId == photoId);
            int position = titlePosition + photoIndex + 1;
            return position;
        }

        private string GetTitleForPosition(int titlePosition)
        {
            string title;
            if (_titles.TryGetValue(titlePosition, out title))
            {
                return title;
            }
            // A title's index in _titlePositions equals its group's index in _photosGroupedPerDay.
            var titleIndex = _titlePositions.IndexOf(titlePosition);
            var photosFromDate = _photosGroupedPerDay[titleIndex];
             // The heading shows the creation date of the group's first photo, so a group
             // must never be empty.
             var dateString = photosFromDate[0].DateTimeCreated.ToLocaleFormattedDateString();
            
            _titles.Add(titlePosition, dateString);
            return dateString;
        }

        void ThumbnailViewOnClick(object sender, EventArgs eventArgs)
        {
            if (ThumbnailClick != null)
            {
                var holder = (sender as View).Tag as ThumbnailViewHolder;
                ThumbnailClick(holder.Photo);
            }
        }

        void ThumbnailViewOnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
        {
            if (ThumbnailLongPress != null)
            {
                var holder = (sender as View).Tag as ThumbnailViewHolder; 
                ThumbnailLongPress(holder.Photo);
            }
        }

      

        public override int ItemCount
        {
            get { return _titlePositions.Count + _totalPhotosCount; }
        }

        /// <summary>
        /// A position found in _titlePositions is a title row; every other position is a thumbnail.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            return _titlePositions.Contains(position) ? ViewTypeTitle : ViewTypeThumbnail;
        }
    }
}
