/*
 * Translates fixed UI terms through per-application JSON files embedded in this assembly, each
 * named as the app name plus "_en.json". Every lookup first checks the app name against the
 * allowed list. It then reads and parses the matching resource and looks up the term's key. A miss
 * falls back to the default app's file and then to the "default" file, and the key itself is the
 * last resort. The result is cased by the requested style using the invariant culture; the
 * instance methods only supply the app names to the static Translate.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    using NORVEVIA.ObservationApi.Client.Core.Logging;

    using Newtonsoft.Json.Linq;

    public class Translator
    {
        /// <summary>
        /// Lowercase names that also serve as resource file prefixes. Default is not in
        /// AllowedAppNames; CheckAppName returns it only as the last fallback.
        /// </summary>
        public static class ApplicationNames
        {
            public const string Default = "default";
            public const string Quaviren = "quaviren";
            public const string QuavirenVisitedByRelations = "quaviren_visited";
            public const string DalmeLiaField = "ebridafield";
        }

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        
        private static readonly String[] AllowedAppNames = 
            {
                ApplicationNames.Quaviren, 
                ApplicationNames.DalmeLiaField, 
                ApplicationNames.QuavirenVisitedByRelations
            };

        private readonly string _defaultAppName;
        private const string LanguageCode = "en";
        private readonly string _appName;

        public string AppName => _appName;
        public string DefaultAppName => _defaultAppName;

        /// <summary>
        /// appName is checked and normalized at once. defaultAppName is stored as given, or
        /// "default" when null, and is checked again on every Translate call.
        /// </summary>
        public Translator(string appName, string defaultAppName)
        {
            _appName = CheckAppName(appName, defaultAppName);
            _defaultAppName = defaultAppName ?? "default";
        }

        public string Translate(ITranslatable translatable, TranslationOutputStyle style = TranslationOutputStyle.Default)
        {
            return Translate(_appName, translatable, style, _defaultAppName);
        }

        public static string Translate(string appName, ITranslatable translatable, TranslationOutputStyle style = TranslationOutputStyle.Default, string defaultAppName = ApplicationNames.Default)
        {
            appName = CheckAppName(appName, defaultAppName);
            
            var translation = TryGetTranslation(appName, translatable, defaultAppName);

            // fallback for appName
            if (translation == translatable.Key && !String.IsNullOrEmpty(appName) && appName.ToLower() != defaultAppName)
            {
                // A key returned unchanged counts as a miss. Example: with app "quaviren_visited",
                // default "quaviren" and key "sheet" absent from quaviren_visited_en.json, the
                // lookup tries quaviren_en.json, then default_en.json.
                translation = TryGetTranslation(defaultAppName, translatable, Translator.ApplicationNames.Default);

                // fallback for defaultAppName
                if (translation == translatable.Key && !String.IsNullOrEmpty(defaultAppName) && defaultAppName.ToLower() != Translator.ApplicationNames.Default)
                {
                    translation = TryGetTranslation(Translator.ApplicationNames.Default, translatable, Translator.ApplicationNames.Default);
                }
            }
            
            // A JSON null value cast to string gives null, and that becomes an empty string here.
            translation = translation ?? String.Empty;
            
            // format
            CultureInfo ci = CultureInfo.InvariantCulture;
            // The default style lowercases the whole text, so a key returned as is, such as
            // "select trial", stays lowercase. Any style outside these three cases throws.
            switch (style)
            {
                case TranslationOutputStyle.Default:
                    translation = translation.ToLower(ci);
                    break;
                case TranslationOutputStyle.Capitalized:
                    translation = translation.FirstCharToUpper(ci);
                    break;
                case TranslationOutputStyle.Uppercase:
                    translation = translation.ToUpper(ci);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(style), style, null);
            }

            return translation;
        }

        /// <summary>
        /// Returns the key itself when the file is missing or empty or lacks the key. The JSON is
        /// read and parsed again on every call, and the key must match exactly, including case.
        /// </summary>
        private static string TryGetTranslation(string appName, ITranslatable translatable, string defaultAppName)
        {
            if (translatable == null)
            {
                throw new ArgumentNullException(nameof(translatable));
            }

            var key = translatable.Key;

            var translationsJsonString = GetTranslationsJsonString(appName, defaultAppName);
            if (String.IsNullOrEmpty(translationsJsonString))
            {
                return key;
            }

            var translationsJsonObject = JObject.Parse(translationsJsonString);
            var translation = key;
            if (translationsJsonObject.TryGetValue(key, out var translationToken))
            {
                translation = (String) translationToken;
            }

            return translation;
        }

        private static string GetTranslationsJsonString(string appName, string defaultAppName)
        {
            if (String.IsNullOrEmpty(appName))
            {
                appName = defaultAppName;
            }

            return GetFile(GetFileName(appName.ToLower()));
        }
        
        private static string GetFileName(string appName)
        {
            // Example: app name "quaviren" gives "quaviren_en.json".
            return appName + "_" + LanguageCode + ".json";
        }

        /// <summary>
        /// Picks the first allowed name from appName and then defaultAppName, lowercased. Examples:
        /// "Quaviren" gives "quaviren"; "other" with default "ebridafield" gives "ebridafield"; two
        /// unknown names give "default". An empty appName retries with defaultAppName, using
        /// "default" as its fallback.
        /// </summary>
        private static string CheckAppName(string appName, string defaultAppName)
        {
            if (String.IsNullOrEmpty(appName))
            {
                return CheckAppName(defaultAppName, Translator.ApplicationNames.Default);
            }

            var lowerAppName = appName.ToLower();
            var lowerDefaultAppName = defaultAppName?.ToLower() ?? Translator.ApplicationNames.Default;
            return AllowedAppNames.Contains(lowerAppName)
                ? lowerAppName
                : AllowedAppNames.Contains(lowerDefaultAppName)
                    ? lowerDefaultAppName
                    : Translator.ApplicationNames.Default;
        }

        private static string GetFile(string fileName)
        {
            return GetResourceFile("NORVEVIA.ObservationApi.Client.Core.Droid.Translations." + fileName);
        }

        /// <summary>
        /// Returns null and logs the resource name when the stream is absent or its content is
        /// empty.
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
            Log.Error(m => m("Error getting translation file: " + resourceName));
            return null;
        }
    }
}
