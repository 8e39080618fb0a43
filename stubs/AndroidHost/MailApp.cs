// Stand-in for the Android device (not an Android type): the phone's mail app. It takes the send intent
// (android.intent.action.SEND) and shows the mail it composes from it on the console: recipients, subject and the
// file name of the attachment behind the content URI it was given. No mail is sent.
using System;
using System.IO;
using Android.Content;

namespace AndroidHost
{
    public sealed class MailApp
    {
        public void Compose(Intent intent)
        {
            var to = string.Join(", ", intent.GetStringArrayExtra(Intent.ExtraEmail) ?? Array.Empty<string>());
            var attachment = intent.GetExtra(Intent.ExtraStream) as Android.Net.Uri;
            Console.WriteLine($"mail app: to {to}, subject \"{intent.GetStringExtra(Intent.ExtraSubject)}\", attachment {Path.GetFileName(attachment?.LocalPath)}");
        }
    }
}
