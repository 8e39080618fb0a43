// Stand-in for the Microsoft.AppCenter.Crashes package: the attachments callback of crash reports. The stand-in sends
// no reports, so the callback is only kept; ErrorAttachmentLog holds the text it is given.
using System.Collections.Generic;
using System.Text;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public partial class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }
    }

    public class ErrorReport
    {
    }

    public class ErrorAttachmentLog
    {
        public byte[] Data { get; private set; }

        public string FileName { get; private set; }

        public string ContentType { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName)
        {
            return new ErrorAttachmentLog { Data = Encoding.UTF8.GetBytes(text ?? string.Empty), FileName = fileName, ContentType = "text/plain" };
        }
    }
}
