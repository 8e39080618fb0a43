// Stand-in for the Android host (AndroidX.Core): AndroidX.Core.View.MenuItemCompat (menu item helpers).
using Android.Views;

namespace AndroidX.Core.View
{
    public partial class MenuItemCompat : Java.Lang.Object
    {
        public const int ShowAsActionNever = 0;
        public const int ShowAsActionIfRoom = 1;
        public const int ShowAsActionAlways = 2;
        public const int ShowAsActionWithText = 4;
        public const int ShowAsActionCollapseActionView = 8;

        public static void SetShowAsAction(IMenuItem item, int actionEnum)
        {
            // A null item is ignored here and the other helpers give null or false, whereas
            // AndroidX throws on null.
            item?.SetShowAsAction((ShowAsAction)actionEnum);
        }

        public static Android.Views.View GetActionView(IMenuItem item) => item?.ActionView;

        public static IMenuItem SetActionView(IMenuItem item, Android.Views.View view) => item?.SetActionView(view);

        public static IMenuItem SetActionView(IMenuItem item, int resId) => item?.SetActionView(resId);

        public static bool ExpandActionView(IMenuItem item) => item != null && item.ExpandActionView();

        public static bool CollapseActionView(IMenuItem item) => item != null && item.CollapseActionView();

        public static bool IsActionViewExpanded(IMenuItem item) => item != null && item.IsActionViewExpanded;
    }
}
