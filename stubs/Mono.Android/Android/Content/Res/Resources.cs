// Stand-in for the Android host (Mono.Android): Android.Content.Res.Resources, the app's resource values and the
// device's configuration/display metrics. Values come from the host: it sets the static resolvers once it has
// read the app's resource XML (values/colors.xml, strings.xml, dimens.xml); without them colours are opaque black,
// strings are the resource's id and dimensions 0.
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;

namespace Android.Content.Res
{
    public partial class Resources : Java.Lang.Object
    {
        private static Resources system;

        /// <summary>Resolves a colour resource id to ARGB (null when unknown). Set by the host.</summary>
        public static Func<int, int?> ColorResolver;

        /// <summary>Resolves a string resource id to its text (null when unknown). Set by the host.</summary>
        public static Func<int, string> StringResolver;

        /// <summary>Resolves a dimension resource id to pixels (null when unknown). Set by the host.</summary>
        public static Func<int, float?> DimensionResolver;

        public Resources()
        {
        }

        public Resources(Configuration configuration, DisplayMetrics displayMetrics)
        {
            if (configuration != null)
            {
                Configuration = configuration;
            }

            if (displayMetrics != null)
            {
                DisplayMetrics = displayMetrics;
            }
        }

        /// <summary>The system's resources (the same device configuration and metrics as the app's).</summary>
        public static Resources System
        {
            get { return system ?? (system = new Resources()); }
            set { system = value; }
        }

        public virtual Configuration Configuration { get; set; } = new Configuration();

        public virtual DisplayMetrics DisplayMetrics { get; set; } = new DisplayMetrics();

        public virtual Color GetColor(int id)
        {
            return new Color(ResolveColor(id));
        }

        public virtual Color GetColor(int id, Theme theme)
        {
            return GetColor(id);
        }

        public virtual Drawable GetDrawable(int id)
        {
            return new ResourceDrawable(id);
        }

        public virtual Drawable GetDrawable(int id, Theme theme)
        {
            return GetDrawable(id);
        }

        public virtual string GetString(int id)
        {
            return StringResolver?.Invoke(id) ?? id.ToString();
        }

        public virtual string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            var format = GetString(id);
            try
            {
                return string.Format(format, formatArgs);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        public virtual float GetDimension(int id)
        {
            return DimensionResolver?.Invoke(id) ?? 0f;
        }

        public virtual int GetDimensionPixelSize(int id)
        {
            return (int)Math.Round(GetDimension(id));
        }

        internal static int ResolveColor(int id)
        {
            return ColorResolver?.Invoke(id) ?? unchecked((int)0xFF000000);
        }

        public partial class Theme : Java.Lang.Object
        {
        }
    }
}
