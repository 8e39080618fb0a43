/*
 * Checks, signed in and synchronised, the event log screen with its DEBUG filter and its Clear
 * menu, and the mail screens that zip a database backup or the event log with a typed password and
 * hand it to the mail app as an outgoing intent. The zip is opened here with that password to
 * check what it holds. Without a mail app, or with an empty log, a toast is expected instead of a
 * mail.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Widget;
using ICSharpCode.SharpZipLib.Zip;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using ObservationApi.Tests.Database;
using Xunit;

namespace ObservationApi.Tests.Jobs
{
    /// <summary>
    /// As a user signed in: the event log screen, and e-mailing a database backup or
    /// the event log to the phone's mail app.
    /// </summary>
    [Collection(DefaultContextCollection.Name)]
    public sealed class EventLogAndEmailTests : IDisposable
    {
        /// <summary>
        /// Typed on the mail screen and used again by Unzipped to open the attachment, so the zip
        /// must open with the password the user gave.
        /// </summary>
        private const string Password = "s3cret-backup";

        private readonly AppSession _app = new AppSession();

        private AndroidHost.Screen Screen => _app.Screen;

        [Fact]
        public void TheEventLogShowsTodaysEntriesShowsDebugEntriesOnRequestAndIsCleared()
        {
            _app.SignInAndSynchronise();
            // DbLogger keeps DEBUG out of the log, so one is written into Core's log buffer directly.
            DbLoggerBuffer.Instance.RecordLogEntry("Test", LogLevel.Debug, m => m("A debug entry"));
            OpenSetting(PreferenceKeyNames.EventLog);

            var rows = _app.Rows("lvLogEntries");
            // The sign-in done by SignInAndSynchronise is logged at INFO and listed on the screen.
            Assert.Contains(rows, r => r.EndsWith(" INFO Signin successful."));
            // DEBUG entries stay hidden until the menu asks for them.
            Assert.DoesNotContain(rows, r => r.Contains("DEBUG"));

            Screen.Menu("Show DEBUG entries");
            Assert.Contains(_app.Rows("lvLogEntries"), r => r.EndsWith(" DEBUG A debug entry"));
            Assert.Contains("Hide DEBUG entries", Screen.Render());

            Screen.Menu("Clear");
            // After Clear no row is left, the DEBUG entry included.
            Assert.Empty(_app.Rows("lvLogEntries"));
        }

        [Fact]
        public void EmailingABackupHandsTheMailAppAZipWithTheDatabaseThatOpensWithThePassword()
        {
            _app.SignInAndSynchronise();
            OpenSetting(PreferenceKeyNames.DatabaseBackup);
            Screen.Type("etxtBackupPassword", Password);
            Screen.Click("btnSend");

            // The last intent sent outside the app is the one handed to the mail app.
            var mail = _app.Device.OutsideIntents.Last();
            Assert.Equal(new[] { "support@contoso.example" }, mail.GetStringArrayExtra(Intent.ExtraEmail));
            var database = Path.GetFileNameWithoutExtension(ObservationApiContextManager.Instance.GetDefaultContext().DatabasePath);
            // The database entry is named after the database file without its extension, followed
            // by a dash; Single fails when there is no such entry or more than one.
            var entry = Unzipped(mail).Single(e => e.Name.StartsWith(database + "-"));
            // SQLite files begin with the header text SQLite format 3, so this shows the entry
            // opened with the password and holds a database.
            Assert.StartsWith("SQLite format 3", entry.Text);
        }

        [Fact]
        public void EmailingTheEventLogHandsTheMailAppTheLogZipAndSaysSoWhenTheLogIsEmpty()
        {
            _app.SignInAndSynchronise();
            OpenSetting(PreferenceKeyNames.EventLogEmail);
            Screen.Type("etxtBackupPassword", Password);
            Screen.Click("btnSend");

            var mail = _app.Device.OutsideIntents.Last();
            Assert.Equal("Observation App Event Log", mail.GetStringExtra(Intent.ExtraSubject));
            // The log mail has exactly one zip entry, and it holds the logged sign-in.
            Assert.Contains("Signin successful.", Unzipped(mail).Single().Text);

            // Back in the settings, the log is cleared on its own screen, then the mail screen is
            // opened again to send the now empty log.
            _app.Device.Back();
            Screen.Click(PreferenceKeyNames.EventLog);
            Screen.Menu("Clear");
            _app.Device.Back();
            Screen.Click(PreferenceKeyNames.EventLogEmail);
            Screen.Click("btnSend");
            Assert.Equal("The event log is empty, nothing to mail", LastToast);
            // No new intent went out: the last one is still the first mail.
            Assert.Same(mail, _app.Device.OutsideIntents.Last());
        }

        [Fact]
        public void WithoutAMailAppTheEmailScreenSaysNoMailAccountIsConfigured()
        {
            _app.SignInAndSynchronise();
            // With no mail app on the device the mail screen cannot send and says so in a toast.
            _app.Device.MailApp = null;
            OpenSetting(PreferenceKeyNames.DatabaseBackup);
            Screen.Click("btnSend");

            Assert.StartsWith("No mail account configured.", LastToast);
        }

        private static string LastToast
        {
            // Toast.Shown is read under its own lock; LastOrDefault gives null when no toast was
            // shown.
            get { lock (Toast.Shown) { return Toast.Shown.LastOrDefault(); } }
        }

        private void OpenSetting(string key)
        {
            _app.OpenSettings();
            Screen.Click(key);
        }

        /// <summary>The entries of the mail's zip attachment, opened with the password typed.</summary>
        private static (string Name, string Text)[] Unzipped(Intent mail)
        {
            // The attachment is a file URI, so its LocalPath opens the zip on the host's disk.
            var attachment = (Android.Net.Uri)mail.GetExtra(Intent.ExtraStream);
            using (var zip = new ZipFile(attachment.LocalPath) { Password = Password })
            {
                // ToArray runs inside the using block, so every entry is read before the ZipFile
                // is closed.
                return zip.Cast<ZipEntry>().Select(e =>
                {
                    using (var reader = new StreamReader(zip.GetInputStream(e)))
                    {
                        return (e.Name, reader.ReadToEnd());
                    }
                }).ToArray();
            }
        }

        public void Dispose()
        {
            _app.Dispose();
        }
    }
}
