/*
 * Loads the tips shown in the app from a JSON file embedded in this assembly, choosing the file by
 * the default context's application name. GetTipsCollection deserializes that file and keeps only
 * the tips flagged for Android. The application name is lowercased and must be one of the allowed
 * names. Anything else selects the default tips file, as does a missing context, missing settings
 * or an empty name.
 */
namespace NORVEVIA.ObservationApi.Client.Core.TipsModels
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using NORVEVIA.ObservationApi.Client.Core.Logging;

    public class TipsLoader
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These names have their own tips resource. They are compared after lowercasing, so
        /// "Quaviren" matches.
        /// </summary>
        private static readonly String[] AllowedAppNames = {"quaviren", "ebridafield"};

        public static TipsCollection GetTipsCollection()
        {
            var tipsCollection = JsonConverter.Deserialize<TipsCollection>(GetTipsAsset());
            // Tips with Android set to false are dropped, so an iOS-only tip never appears here.
            tipsCollection.Tips = tipsCollection.Tips.Where(t => t.Android).ToList();
            return tipsCollection;
        }

        private static string GetTipsAsset()
        {
            // Example: application name "Quaviren" loads resource
            // "NORVEVIA.ObservationApi.Client.Core.Droid.Tips.tips-quaviren.json".
            return GetResourceFile("NORVEVIA.ObservationApi.Client.Core.Droid.Tips.tips-" + GetApplicationName() + ".json");
        }

        /// <summary>
        /// Returns null and logs an error when the resource is absent or empty, so callers get null
        /// rather than an exception.
        /// </summary>
        private static string GetResourceFile(string resourceName)
        {
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        if (!String.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
            }
            Log.Error(m => m("Error getting tips file: {0}", resourceName));
            return null;
        }

        private static string GetApplicationName()
        {
            var applicationName = ObservationApiContextManager.Instance.GetDefaultContext()?.Settings?.ApplicationName;

            if (String.IsNullOrEmpty(applicationName))
            {
                return "default";
            }

            var lowerApplicationName = applicationName.ToLower();
            return AllowedAppNames.Contains(lowerApplicationName)
                ? lowerApplicationName
                : "default";
        }
    }
}
