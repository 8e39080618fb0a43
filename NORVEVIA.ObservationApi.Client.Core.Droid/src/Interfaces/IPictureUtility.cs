/*
 * Declares picture capture and photo file handling. TakePicture and ChoosePicturesFromGallery are
 * each keyed by item, property and property value group ids, and each returns an Rx Subject of
 * PhotoIdentifier that the caller subscribes to instead of receiving a result directly.
 */
using System.Reactive.Subjects;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces
{
    public interface IPictureUtility
    {
        Subject<PhotoIdentifier> TakePicture(string itemId, string propertyId, string propertyValueGroupId);
        Subject<PhotoIdentifier> ChoosePicturesFromGallery(string itemId, string propertyId, string propertyValueGroupId);
        void DeletePhotoFiles(Photo photo);
        string GetPhotoPath(Photo photo);
    }
}
