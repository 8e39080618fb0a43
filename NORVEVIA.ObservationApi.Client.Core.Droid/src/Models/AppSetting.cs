namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Appsettings file model
    /// </summary>
    public class AppSetting
    {
        /// <summary>
        /// The name of the setting in the appsettings file
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The value of the setting in the appsettings file
        /// </summary>
        public string Value { get; set; }
    }
}
