/*
 * Reports errors that come with an exception to App Center Crashes, adding the service's extra
 * info values, client settings, and device and network state. Every other level falls back to
 * LoggerBase's no-ops. The extra info is read from the database before the callback runs, while
 * the other properties are collected only when the caller invokes the format handler.
 */
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using Microsoft.AppCenter.Crashes;
using System;
using Xamarin.Essentials;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class AppCenterLogger : LoggerBase
    {
        public AppCenterLogger(string name) : base(name)
        {
        }

        /// <summary>
        /// Only the overload with an exception is overridden, so Error without an exception logs
        /// nothing here. GetLogEntryDetailsAsDictionary catches nothing, so a database failure
        /// while reading it propagates out of this call.
        /// </summary>
        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            var serviceInfoProvider = new ServiceExtraInfoValuesLogEntryDetailsProvider("ctx");
            var serviceInfoDictionary = serviceInfoProvider.GetLogEntryDetailsAsDictionary();
            var settings = ObservationApiContextManager.Instance.GetDefaultContext().Settings;

            formatMessageCallback(
                (format, args) => {
                    string device=string.Empty;
                    // Each profile is prefixed with a separator, so WiFi and Cellular give ",
                    // WiFi, Cellular" with a leading comma.
                    foreach(Xamarin.Essentials.ConnectionProfile cp in Xamarin.Essentials.Connectivity.ConnectionProfiles)
                    {
                        device += ", " + cp.ToString();
                    }
                    serviceInfoDictionary.Add("Message", string.Format(format, args));

                    serviceInfoDictionary.Add("Backend url", settings.BackendUri);
                    // Only whether an API key is set is reported: the value is replaced by
                    // asterisks, or left empty when there is none.
                    serviceInfoDictionary.Add("API key", string.IsNullOrEmpty(settings.ApiKey) ? string.Empty : "***");

                    serviceInfoDictionary.Add("Available ConnectionProfiles", device ?? string.Empty);
                    serviceInfoDictionary.Add("Connectivity.NetworkAccess", Xamarin.Essentials.Connectivity.NetworkAccess.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("DeviceInfo.DeviceType", Xamarin.Essentials.DeviceInfo.DeviceType.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("DeviceInfo.Idiom", string.Join(",", new object[] { Xamarin.Essentials.DeviceInfo.Idiom })  ?? string.Empty);

                    // GetTotalMemory(true) forces a collection before measuring. Integer division
                    // turns bytes into whole megabytes, e.g. 52,428,800 bytes gives 50.
                    var memory = GC.GetTotalMemory(true) / 1024 / 1024;
               
                    serviceInfoDictionary.Add("Total allocated Memory (MB)", memory.ToString() ?? string.Empty);

                    serviceInfoDictionary.Add("CompressImages", settings.CompressImages.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("ConnectionTimeout", settings.ConnectionTimeout.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("ConnectionType", settings.ConnectionType ?? string.Empty);
                    serviceInfoDictionary.Add("DeviceId", settings.DeviceId ?? string.Empty);
                    serviceInfoDictionary.Add("GpsTimeout.TotalSeconds", settings.GpsTimeout.TotalSeconds.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("IsBluetoothEnabled", settings.IsBluetoothEnabled.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("IsOidcLoginAvailable", settings.IsOidcLoginAvailable.ToString() ?? string.Empty);
                    serviceInfoDictionary.Add("WasLastBluetoothConnectAttemptSuccess", settings.WasLastBluetoothConnectAttemptSuccess.ToString() ?? string.Empty);

                    // Runs only inside the format handler, so a caller that never invokes it
                    // reports nothing.
                    Crashes.TrackError(e, serviceInfoDictionary);
                }); 
        }
    }
}
