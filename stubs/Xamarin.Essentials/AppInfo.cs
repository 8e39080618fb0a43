// Stand-in for the Xamarin.Essentials package: AppInfo, the app's version, taken from the entry assembly's version.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static partial class AppInfo
    {
        private static Version Version => Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0, 0);

        /// <summary>
        /// As the manifest's versionName, e.g. "1.2.0.5".
        /// </summary>
        public static string VersionString => Version.ToString();

        /// <summary>
        /// As the manifest's versionCode, a single number.
        /// </summary>
        public static string BuildString => Math.Max(0, Version.Revision).ToString();
    }
}
