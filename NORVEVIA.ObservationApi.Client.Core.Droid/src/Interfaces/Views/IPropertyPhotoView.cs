/*
 * View contract for the photos of one property of the current item. The presenter reads the user,
 * sheet and property ids. It drives the photo menu, delete confirmation, errors, toasts, reloads
 * and full-screen display.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IPropertyPhotoView
    {
        string UserId { get; }
        string SheetId { get; }
        string PropertyId { get; }

        void CurrentItemChanged();

        void ShowPhotoMenu(string photoId);

        void ShowErrorDialog(string title, string message, string buttonText);

        void ShowConfirmDeleteDialog(string photoId, string title, string message, string positiveButtonText,
            string cancelButtonText);

        void ShowToastMessage(string message);

        void SetDownloadingPhotoId(string photoId);

        void ReloadPhotos();

        void OpenFullscreenPhoto(Photo photo);
    }
}
