// Stand-in for the Android host (Mono.Android): Android.App.Activity, one screen of the app.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;

namespace Android.App
{
    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public partial class Activity : ContextWrapper
    {
        public Activity()
        {
        }

        protected Activity(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Starting another activity is the host's part (its activity stack).
        /// </summary>
        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            Application.Host.StartActivity(this, intent, requestCode, null);
        }

        public virtual void Finish()
        {
            IsFinishing = true;
            Application.Host.FinishActivity(this);
        }

        /// <summary>
        /// The stand-in host grants every permission, so the result reports all of them granted.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
