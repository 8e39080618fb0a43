// Stand-in for the Android host (AndroidX.Core): AndroidX.Core.Widget.TextViewCompat (auto-size kept as data).
using Android.Widget;

namespace AndroidX.Core.Widget
{
    public partial class TextViewCompat : Java.Lang.Object
    {
        public const int AutoSizeTextTypeNone = 0;
        public const int AutoSizeTextTypeUniform = 1;

        public static void SetAutoSizeTextTypeUniformWithConfiguration(TextView textView, int autoSizeMinTextSize, int autoSizeMaxTextSize, int autoSizeStepGranularity, int unit)
        {
            if (textView == null)
            {
                return;
            }

            textView.AutoSize = new TextView.AutoSizeConfiguration(autoSizeMinTextSize, autoSizeMaxTextSize, autoSizeStepGranularity, unit);
        }

        public static void SetAutoSizeTextTypeWithDefaults(TextView textView, int autoSizeTextType)
        {
            if (textView == null)
            {
                return;
            }

            textView.AutoSize = autoSizeTextType == AutoSizeTextTypeUniform ? new TextView.AutoSizeConfiguration(12, 112, 1, 2) : null;
        }

        public static void SetTextAppearance(TextView textView, int resId)
        {
            if (textView != null)
            {
                // Only the id is stored here; AndroidX applies the appearance's text size, colour
                // and style to the view.
                textView.TextAppearance = resId;
            }
        }
    }
}
