/*
 * Runs a caller's action only once Android runtime permissions are granted, for either an activity
 * or an AndroidX fragment. On devices below API 23 the action runs at once. Otherwise, if any
 * permission is missing, the whole list is requested under RequestPermissionsId and the action is
 * not run. The grant results come back later in the caller's permission callback, where
 * CheckPermissionGrantResults decides whether the activity must close.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.Core.Content;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
	public static class ObsApiPermissionsChecker
	{
		private static readonly string[] RequiredRuntimePermissions =
		{
			"android.permission.READ_EXTERNAL_STORAGE",
			"android.permission.WRITE_EXTERNAL_STORAGE",
			"android.permission.CAMERA"
		};

		public const int RequestPermissionsId = 1001;
      
		public static void CheckRequiredRuntimePermissions(Activity activity,
			Action onPermissionsOkAction, string[] permissionsToCheck = null)
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M) // Runtime permissions only for API 23+
			{
				// A null argument falls back to the default set. An empty array leaves
				// permissionsOkay true, so the action runs immediately.
				var permissions = permissionsToCheck ?? RequiredRuntimePermissions;
				     
				var permissionsOkay = true;
				foreach (var permission in permissions)
				{
					     
					if (activity.CheckSelfPermission(permission) != (int)Permission.Granted)
					{
						permissionsOkay = false;
					    break;
					}
				}
				
				// On failure every permission in the list is requested, including ones already
				// granted. The caller must re-run its action after the results arrive.
				if (permissionsOkay)
				  onPermissionsOkAction();
				else
				  activity.RequestPermissions(permissions, RequestPermissionsId);
			}
			else
			{
				onPermissionsOkAction();
			}
		}
		     


		public static void CheckRequiredRuntimePermissions(Fragment fragment,
			Action onPermissionsOkAction, string[] permissionsToCheck = null)
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.M) // Runtime permissions only for API 23+
			{
				var permissions = permissionsToCheck ?? RequiredRuntimePermissions;

				var permissionsOkay = true;
				foreach (var permission in permissions)
				{
				if (ContextCompat.CheckSelfPermission(fragment.Context, permission) != (int)Permission.Granted)
					{
						permissionsOkay = false;
						break;
					}
				}

				if (permissionsOkay)
					onPermissionsOkAction();
				else
					fragment.RequestPermissions(permissions, RequestPermissionsId);
			}
			else
			{
				onPermissionsOkAction();
			}
		}

		public static bool CheckPermissionGrantResults(Permission[] grantResults, Activity activity)
		{
			var result = true;
			// There is no early exit, but any denial flips the result. An empty grantResults array
			// yields true.
			foreach (var grantResult in grantResults)
			{
				if (grantResult != Permission.Granted)
				{
					result = false;
				}
			}

			if (!result)
			{
				CloseAppAndShowToastToUser(activity);
			}

			return result;
		}

		private static void CloseAppAndShowToastToUser(Activity activity)
		{
			Toast.MakeText(activity,
					"This app cannot function without these permissions. Please accept all of them. Go to application info to activate them manually", ToastLength.Long)
				.Show();
			// The toast is shown first and only this activity is finished.
			activity.Finish();
		}
	}
}
