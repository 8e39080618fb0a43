/*
 * Singleton that stamps a log entry with Android platform details. It adds the OS name, the
 * release, incremental, codename and SDK level from Android.OS.Build.VERSION, and the device and
 * model names from Android.OS.Build.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    public class AndroidLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        /// <summary>
        /// Built once when the type is initialised; the private constructor leaves Instance as the
        /// only way to get it.
        /// </summary>
        private static readonly ILogEntryDetailsProvider InstanceImpl = new AndroidLogEntryDetailsProvider();

        public static ILogEntryDetailsProvider Instance => InstanceImpl;

        private AndroidLogEntryDetailsProvider()
        {
        }

        public void AttachDetailsTo(LogEntry logEntry)
        {
            // Appends seven details without clearing earlier ones, so calling twice on one entry
            // adds a second set of seven. Each detail gets its own new GUID. SdkInt is turned into
            // text through string interpolation.
            logEntry.Details.AddRange(new[]{
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="OS",Value ="Android"},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="OS version (Android.OS.Build.VERSION.Release)",Value =Android.OS.Build.VERSION.Release},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="OS version - source control (Android.OS.Build.VERSION.Incremental)",Value =Android.OS.Build.VERSION.Incremental},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="OS version - development codename (Android.OS.Build.VERSION.Codename)",Value =Android.OS.Build.VERSION.Codename},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="OS version - SDK version (Android.OS.Build.VERSION.SdkInt)",Value =$"{Android.OS.Build.VERSION.SdkInt}"},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="Device (Android.OS.Build.Device)",Value =Android.OS.Build.Device},
                new LogEntryDetail(){LogEntryDetailGuid =Guid.NewGuid().ToString(),Key="Device (Android.OS.Build.Model)",Value =Android.OS.Build.Model},
            });
        }
    }
}
