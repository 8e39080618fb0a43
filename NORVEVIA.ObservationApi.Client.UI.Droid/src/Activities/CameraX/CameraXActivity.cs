using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Widget;
using AndroidX.AppCompat.App;
using NORVEVIA.ObservationApi.Client.UI.Droid.Helpers.CameraX;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.CameraX
{
    /// <summary>
    /// The app's own camera screen, used instead of the system camera app when
    /// Settings.UseCameraX is on. AndroidPictureUtility starts it for result with
    /// MediaStore.ExtraOutput, the FileProvider URI of the file the photo must be written to, and
    /// on Result.Ok reads that file. The shutter button takes the picture with the device camera
    /// into the same URI; back sets no result, so the caller gets Canceled and keeps nothing.
    /// </summary>
    [Activity(Label = "Camera",
        Theme = "@style/ObsApi",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ExcludeFromRecents = true)]
    public class CameraXActivity : AppCompatActivity
    {
        /// <summary>
        /// Only this activity sees the code; the caller's 43981 result is set from it.
        /// </summary>
        private const int RequestCodeCapture = 6201;

        private Button _shutterButton;

        private Android.Net.Uri OutputUri => Intent.GetParcelableExtra(MediaStore.ExtraOutput) as Android.Net.Uri;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.CameraXActivityView);

            _shutterButton = FindViewById<Button>(Resource.Id.btnCameraXShutter);
            _shutterButton.SetOnClickListener(new OnClickListener(TakePicture));
        }

        /// <summary>
        /// The button stays disabled while a capture runs, so a second press cannot write the same
        /// file twice.
        /// </summary>
        private void TakePicture()
        {
            _shutterButton.Enabled = false;

            var intent = new Intent(MediaStore.ActionImageCapture);
            intent.PutExtra(MediaStore.ExtraOutput, OutputUri);
            // The URI permission the caller granted this activity is passed on to the camera.
            intent.SetFlags(ActivityFlags.GrantWriteUriPermission);
            StartActivityForResult(intent, RequestCodeCapture);
        }

        /// <summary>
        /// Only a saved picture ends the screen with Ok. After a failed or cancelled capture the
        /// shutter is offered again, and back still leaves with Canceled.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode != RequestCodeCapture)
            {
                base.OnActivityResult(requestCode, resultCode, data);
                return;
            }

            if (resultCode == Result.Ok)
            {
                SetResult(Result.Ok);
                Finish();
                return;
            }

            _shutterButton.Enabled = true;
        }
    }
}
