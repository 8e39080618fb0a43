/*
 * Builds locations and names for observation photos and shrinks photo files in place. Backend URLs
 * and local paths are both built from the default context's settings: URLs point at the backend's
 * photos resource, and paths point into the configured photo directory. CreatePhotoIdentifier
 * names a new file from the current time and its item, property and group ids. CompressPhoto later
 * downsamples that file into a temporary JPEG and swaps it in over the original.
 */
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

using System;
using System.IO;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class PhotoHelper
    {
        public const string SaveImage = "Save Image";
        public const string CouldNotSaveImageMessage = "Could not save image. Is there enough storage space?";

        public static string GetPhotoUrl(string photoId)
        {
            var context = ObservationApiContextManager.Instance.GetDefaultContext();

            // Parts are joined by plain concatenation with '/' and no normalization: backend URI,
            // photos resource name, photo id.
            return context.Settings.BackendUri + "/" + ResourceNames.Photos + "/" + photoId;
        }

        public static string GetPhotoPath(string fileName)
        {
            var settings = GetSettings();
            var filePath = Path.Combine(settings.PhotoDirectory, fileName);

            return filePath;
        }

        public static PhotoIdentifier CreatePhotoIdentifier(string itemId, string propertyId, string propertyValueGroupId)
        {
            if (itemId == null) throw new ArgumentNullException(nameof(itemId));
            if (propertyId == null) throw new ArgumentNullException(nameof(propertyId));
            if (propertyValueGroupId == null) throw new ArgumentNullException(nameof(propertyValueGroupId));

            // Local time to the millisecond comes first, followed by
            // itemId-propertyId-groupId.jpg, so names for the same item, property and group differ
            // unless taken in the same millisecond.
            var fileName = $"{DateTime.Now:yyyyMMddHHmmss-fff}-{itemId}-{propertyId}-{propertyValueGroupId}.jpg";

            return new PhotoIdentifier
            {
                ItemId = itemId,
                PropertyId = propertyId,
                PropertyValueGroupId = propertyValueGroupId,
                FileName = fileName
            };
        }

        /// <summary>
        /// Resize image
        /// </summary>
        /// <param name="picture">PhotoIdentifier to resize</param>
        public static void CompressPhoto(PhotoIdentifier picture)
        {
            // The configured destination height is used as the limit for the longest edge.
            int compressedLongestEdgeSize = CompressionParameters.DestinationHeight;
            int compressJpegQuality = CompressionParameters.JPEGQuality;

            var settings = GetSettings();

            var filePath= Path.Combine(settings.PhotoDirectory, picture.FileName);
            // The temp file sits in the same directory with a tmp_ prefix; ResizeImage moves it
            // over the original afterwards.
            var tempFilePath = Path.Combine(settings.PhotoDirectory, "tmp_" + picture.FileName);

            ResizeImage(filePath, tempFilePath, compressedLongestEdgeSize, compressJpegQuality);
        }

        private static void ResizeImage(string originalPath, string resizedPath, int destinationLongestEdgeSize, int quality = 80)
        {

            var taskParam = FFImageLoading.ImageService.Instance.LoadFile(originalPath);

            // On iOS the pixel limit is converted with PixelsToDp and floored; other platforms use
            // the pixel value unchanged.
            destinationLongestEdgeSize = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.iOS                
                ? (int)Math.Floor(FFImageLoading.ImageService.Instance.PixelsToDp(destinationLongestEdgeSize))
                : destinationLongestEdgeSize;

            // The same limit for width and height bounds both edges; false keeps images smaller
            // than the limit from being upscaled.
            var smallerTaskParam = taskParam.DownSample(destinationLongestEdgeSize, destinationLongestEdgeSize, false);
            // Blocks on the asynchronous encode through Result, so the calling thread waits until
            // the JPEG stream is ready.
            var stream = smallerTaskParam.AsJPGStreamAsync(quality).Result;

            using (var fs = File.Create(resizedPath))
            {
                // Rewinds the encoded stream before copying so the whole JPEG is written to the
                // temp file.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fs);
            }
            stream.Dispose();
            // The original is deleted and the temp file is renamed in its place, which needs no
            // extra storage.
            File.Delete(originalPath);
            File.Move(resizedPath, originalPath);
        }

        private static IObservationApiSettings GetSettings()
        {
            return ObservationApiContextManager.Instance.GetDefaultContext().Settings;
        }
    }
}
