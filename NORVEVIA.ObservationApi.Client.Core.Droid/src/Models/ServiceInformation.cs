/*
 * Service description with version data. Three arrays are ignored by SQLite, and each is paired
 * with a stored JSON string column.
 */
using SQLite;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ServiceInformation
    {
        private ServiceExtraInfoValue[] _extraInfoValues;
        private AppSetting [] _appSettings;
        private string[] _supportedVersions;
        public string ServiceId { get; set; }
        public string Version { get; set; }

        [Ignore]
        public string[] SupportedVersions
        {
            // Each array getter turns an unset field into a new empty array, so callers never see
            // null.
            get => _supportedVersions ?? new string[0];
            set => _supportedVersions = value;
        }

        public string SupportedVersionsJsonData { get; set; }
        public string MinimumComponentVersion { get; set; }
        public string ExtraInfoValuesJsonData { get; set; }

        [Ignore]
        public ServiceExtraInfoValue[] ExtraInfoValues
        {
            get => _extraInfoValues ?? new ServiceExtraInfoValue[0];
            set => _extraInfoValues = value;
        }

        public string AppSettingsJsonData { get; set; }

        [Ignore]
        public AppSetting[] AppSettings
        {
            get => _appSettings ?? new AppSetting[0];
            set => _appSettings = value;
        }

        /// <summary>
        /// Returns the Value of the first setting whose Name matches exactly, case included. Any
        /// later duplicates are skipped, and no match gives null.
        /// </summary>
        public string GetAppSettingValue(string name)
        {
            var found = AppSettings.FirstOrDefault(x => x.Name == name);

            return found?.Value;
        }

        public string ETag { get; set; }
    }
}
