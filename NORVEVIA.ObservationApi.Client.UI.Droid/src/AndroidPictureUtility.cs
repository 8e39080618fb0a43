/*
 * Starts camera captures and gallery picks through Android activity results, and reports each
 * resulting photo to the caller through a reactive subject. TakePicture and
 * ChoosePicturesFromGallery each create a fresh subject, push a new photo identifier onto a stack
 * and launch an activity with a request code. A result handler later pops that identifier:
 * OnAndroidPictureTaken for captures, OnAndroidPictureSelected for gallery picks. Both handlers
 * funnel into PictureTaken, which checks that the file exists, optionally compresses it and emits
 * it. UpdateActivity replaces the activity that every later launch, URI and dialog uses.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using AndroidX.Core.Content;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using FFImageLoading;
using Xamarin.Essentials;
using Path = System.IO.Path;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.CameraX;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using Java.IO;

namespace NORVEVIA.ObservationApi.Client.UI.Droid
{
    public class AndroidPictureUtility : IPictureUtility
    {
        /// <summary>
        /// Request codes passed to StartActivityForResult, so an activity result can be matched to
        /// a capture or a gallery pick and routed to the right handler.
        /// </summary>
        public const int DispatchTakePictureIntentActionCode = 43981; // 0xABCD
        public const int DispatchChoosePictureIntentActionCode = 44476; // 0xADBC
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private Activity _activity;
        private readonly WeakReference<IHasObservationPresenter> _parentViewWeak;
        /// <summary>
        /// Holds identifiers for launched requests that have no result yet. Each is pushed before
        /// its activity starts and popped by a result handler, so a result pairs with the most
        /// recently pushed identifier.
        /// </summary>
        readonly Stack<PhotoIdentifier> _pictureStack = new Stack<PhotoIdentifier>();

        /// <summary>
        /// Replaced on every TakePicture or ChoosePicturesFromGallery call. Result handlers signal
        /// whichever subject is current, so an earlier caller's subject gets nothing once a newer
        /// request has started.
        /// </summary>
        private Subject<PhotoIdentifier> OnComplete;

        /// <summary>
        /// Looked up on every access rather than cached.
        /// </summary>
        private ObservationApiContext ObservationApiContext => ObservationApiContextManager.Instance.GetDefaultContext();


        public AndroidPictureUtility(Activity activity, WeakReference<IHasObservationPresenter> parentViewWeak)
        {
            _activity = activity;
            _parentViewWeak = parentViewWeak;
        }

        public Subject<PhotoIdentifier> TakePicture(string itemId, string propertyId, string? propertyValueGroupId)
        {
            // Clears the image loader's memory cache and forces a full collection before the
            // camera activity starts.
            ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            OnComplete = new Subject<PhotoIdentifier>();

            var newPicture = PhotoHelper.CreatePhotoIdentifier(itemId, propertyId, propertyValueGroupId);

            // The URI is built before launch because the camera writes its image straight to it
            // through ExtraOutput.
            var outputUri = GetPhotoUri(newPicture.FileName);

            if (ObservationApiContext.Settings.UseCameraX)
            {
                var intent = new Intent(_activity, typeof(CameraXActivity));

                // Grants read and write on the output URI to every activity that resolves this
                // intent, so whichever one handles it can write the file. OnAndroidPictureTaken
                // revokes the grant.
                var resInfoList = _activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                foreach (var resolveInfo in resInfoList)
                {
                    string packageName = resolveInfo.ActivityInfo.PackageName;
                    _activity.GrantUriPermission(packageName, outputUri, ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantReadUriPermission);
                }

                intent.PutExtra(MediaStore.ExtraOutput, outputUri);

                intent.SetFlags(ActivityFlags.GrantWriteUriPermission);
                // Pushed before StartActivityForResult, so the identifier is already on the stack
                // when the result arrives.
                _pictureStack.Push(newPicture);
                _activity.StartActivityForResult(intent, DispatchTakePictureIntentActionCode);
            }
            else
            {
                // Without CameraX, the capture goes to any camera app that answers
                // ActionImageCapture, with the same grant and push steps.
                var intent = new Intent(MediaStore.ActionImageCapture);
                var resInfoList = _activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                foreach (var resolveInfo in resInfoList)
                {
                    string packageName = resolveInfo.ActivityInfo.PackageName;
                    _activity.GrantUriPermission(packageName, outputUri, ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantReadUriPermission);
                }

                intent.PutExtra(MediaStore.ExtraOutput, outputUri);

                intent.SetFlags(ActivityFlags.GrantWriteUriPermission);
                _pictureStack.Push(newPicture);
                _activity.StartActivityForResult(intent, DispatchTakePictureIntentActionCode);
            }

            // Returned at once; values arrive later, when the result handler calls PictureTaken.
            return OnComplete;
        }

        public Subject<PhotoIdentifier> ChoosePicturesFromGallery(string itemId, string propertyId, string? propertyValueGroupId)
        {
            OnComplete = new Subject<PhotoIdentifier>();

            var newPicture = PhotoHelper.CreatePhotoIdentifier(itemId, propertyId, propertyValueGroupId);

            // Only one identifier is pushed. For a multi-select result, its item, property and
            // group ids seed a fresh identifier for each image.
            _pictureStack.Push(newPicture);

            var intent = new Intent(Intent.ActionGetContent, MediaStore.Images.Media.ExternalContentUri);
            // Lets the picker return several images in ClipData instead of a single Data URI.
            intent.PutExtra(Intent.ExtraAllowMultiple, true);
            intent.SetType("image/*");

            var chooserIntent = Intent.CreateChooser(intent, "Add picture");
            _activity.StartActivityForResult(chooserIntent, DispatchChoosePictureIntentActionCode);

            return OnComplete;
        }

        private Android.Net.Uri GetPhotoUri(string fileName)
        {
            string photoPath = PhotoHelper.GetPhotoPath(fileName);

            // GetUriForFile needs a FileProvider registered under this authority whose paths cover
            // the photo file; otherwise it throws.
            var photoUri = FileProvider.GetUriForFile(_activity,
                _activity.PackageName + ".provider",
                new Java.IO.File(photoPath));
            return photoUri;
        }


        public void OnAndroidPictureTaken(Result resultCode)
        {
            // An empty stack means no capture is pending, so the current subject gets an error
            // instead of a value.
            if (!_pictureStack.Any())
            {
                Log.Error(e => e("file path stack is empty while trying to process picture result"));
                OnComplete.OnError(new Exception("empty picture stack"));
                return;
            }

            var pictureIdentifier = _pictureStack.Pop();
            ImageService.Instance.InvalidateMemoryCache();
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

            // Rebuilding the URI from the same file name yields the URI that was granted, so the
            // revoke matches the grant.
            var outputUri = GetPhotoUri(pictureIdentifier.FileName);
            _activity.RevokeUriPermission(outputUri, ActivityFlags.GrantWriteUriPermission | ActivityFlags.GrantReadUriPermission);


            switch (resultCode)
            {
                // Only Ok emits a photo. Canceled and FirstUser return quietly, and no branch
                // calls OnCompleted, so capture subscribers see a value, an error or nothing.
                case Result.Ok:
                    PictureTaken(pictureIdentifier);
                    ImageService.Instance.InvalidateMemoryCache();
                    break;
                case Result.Canceled:
                case Result.FirstUser:
                    break;
                // Any other code errors the subject and is then rethrown to the caller.
                default:
                    var ex = new ArgumentOutOfRangeException(nameof(resultCode), resultCode, "Unexcpeted value");
                    OnComplete.OnError(ex);
                    throw ex;
            }
        }

        public void OnAndroidPictureSelected(Result resultCode, Intent data)
        {
            try
            {
                // A result that is not Ok, or has no data, signals nothing to the subject.
                if (resultCode == Result.Ok && data != null)
                {
                    var picture = _pictureStack.Pop();

                    

                    // ClipData holds the images from a multi-select. Each image gets a new
                    // identifier, and so its own file name. Example: three picks, one of them a
                    // PDF, give two OnNext calls and then OnCompleted.
                    if (data.ClipData != null)
                    {
                        var count = data.ClipData.ItemCount;
                        for (var i = 0; i < count; i++)
                        {
                            var imageUri = data.ClipData.GetItemAt(i)?.Uri;

                            if (IsImage(imageUri))
                            {
                                picture = PhotoHelper.CreatePhotoIdentifier(picture.ItemId, picture.PropertyId, picture.PropertyValueGroupId);
                                ProcessImageUriForPicture(picture, imageUri);
                                PictureTaken(picture);
                            }
                        }
                    }
                    else
                    {
                        var imageUri = data.Data;

                        // A non-image single pick returns before OnCompleted, so the subject stays
                        // open.
                        if (!IsImage(imageUri))
                        {
                            return;
                        }

                        ProcessImageUriForPicture(picture, imageUri);
                        PictureTaken(picture);
                    }


                    OnComplete.OnCompleted();
                }
            }
            catch (Java.IO.IOException e)
            {
                // Only Java IOException is caught here; other exceptions propagate to the caller.
                Log.Error(m => m("Unable to process selected picture. IOException in OnAndroidPictureSelected"), e);
                OnComplete.OnError(new Exception("IO exception whiles selecting pictures"));
            }
        }

        private bool IsImage(Android.Net.Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            // Asks the content resolver for the MIME type and matches the substring "image". For
            // example, "image/jpeg" passes, while a null type or "application/pdf" fails.
            var type = _activity.ContentResolver.GetType(uri);
            bool isImage = !string.IsNullOrEmpty(type) && type.Contains("image");

            if (!isImage)
            {
                Log.Warn(m => m("Selected file is not of type image, skipping file"));
            }

            return isImage;
        }


        void PictureTaken(PhotoIdentifier picture)
        {
            if (picture == null)
            {
                return;
            }

            if (ObservationApiContext == null)
            {
                return;
            }

            // Checks the file that the camera or ProcessImageUriForPicture should have written. If
            // it is missing, a dialog is shown and nothing is emitted.
            var photoFilePath = Path.Combine(ObservationApiContext.Settings.PhotoDirectory, picture.FileName);

            if (!System.IO.File.Exists(photoFilePath))
            {
                // ShowMessage builds an AlertDialog, so it is dispatched to the main thread.
                MainThread.InvokeOnMainThreadAsync(() => { ShowMessage("Save Image", "Could not save image. Is there enough storage space?"); });
                return;
            }

            if (ObservationApiContext.Settings.CompressImages)
            {
                // Compression finishes before subscribers are notified, so they read the
                // compressed file.
                PhotoHelper.CompressPhoto(picture);
            }

            try
            {
                // OnNext runs subscribers inline. An exception from a subscriber is logged and
                // swallowed here, so the remaining ClipData items are still processed.
                OnComplete.OnNext(picture);
            }
            catch (Exception ex)
            {
                Log.Error(m => m("Image not saved - " + ex.Message));
            }
        }

        private void ProcessImageUriForPicture(PhotoIdentifier picture, Android.Net.Uri imageUri)
        {
            // Copies the picked content into the photo directory under the identifier's file name,
            // which is the path PictureTaken checks next.
            var imageStream = _activity.ContentResolver.OpenInputStream(imageUri);

            var file = Path.Combine(ObservationApiContext.Settings.PhotoDirectory, picture.FileName);
            ObservationApiContext.FileSystem.CopyTo(file, imageStream);
        }

        public void DeletePhotoFiles(Photo photo)
        {
            // A photo with a null or empty file name has no files to delete.
            if (string.IsNullOrEmpty(photo.FileName))
            {
                return;
            }

            ObservationApiContext.FileSystem.DeletePhotoFiles(ObservationApiContext.Settings, photo);
        }

        public string GetPhotoPath(Photo photo)
        {
            return PhotoHelper.GetPhotoPath(photo.FileName);
        }

        public void UpdateActivity(Activity activity)
        {
            _activity = activity;
        }

        public void ShowMessage(string title, string errorMessage)
        {
            var builder = new AlertDialog.Builder(_activity);
            builder.SetTitle(title);
            builder.SetMessage(errorMessage);

            // The empty handler leaves the default behaviour, which dismisses the dialog when OK
            // is tapped.
            builder.SetPositiveButton("OK", (sender, e) =>
            {
            });
            builder.Show();
        }
    }
}
