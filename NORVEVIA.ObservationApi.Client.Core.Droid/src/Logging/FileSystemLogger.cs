/*
 * Writes Error and Fatal messages as text blocks to files under a directory that is resolved once
 * through IFileSystem. Errors are appended to a single errors.log, while each fatal message goes
 * to its own new crash report file named by UTC timestamp. After each successful write the file
 * system abstraction is notified of the change. Debug, Info and Warn stay LoggerBase no-ops.
 */
using System;
using System.IO;
using System.Text;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class FileSystemLogger : LoggerBase
    {
        #region Fields

        private const string LongLineSeperator = "------";
        private const string ShortLineSeperator = "---";
        private readonly IFileSystem _fileSystem;
        private readonly string _directoryPath;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// A null fileSystem or path throws. The path is resolved to an absolute directory once
        /// here, and every file name is later combined with it.
        /// </summary>
        public FileSystemLogger(IFileSystem fileSystem, string name, string path)
            : base(name)
        {
            if (fileSystem == null) throw new ArgumentNullException("fileSystem");
            if (path == null) throw new ArgumentNullException("path");

            _fileSystem = fileSystem;
            _directoryPath = _fileSystem.GetAbsolutePath(path, true);
        }

        #endregion

        #region Public Methods and Operators

        public override void Error(Action<FormatMessageHandler> formatMessageCallback)
        {
            // The message is formatted only when the caller invokes the handler. The variant
            // without an exception passes null, so no exception section is written.
            formatMessageCallback(
                (format, args) => ErrorImpl(string.Format(format, args), null));
        }

        public override void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback(
                (format, args) => ErrorImpl(string.Format(format, args), e));
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback)
        {
            formatMessageCallback(
                (format, args) => FatalImpl(string.Format(format, args), null));
        }

        public override void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e)
        {
            formatMessageCallback(
                (format, args) => FatalImpl(string.Format(format, args), e));
        }

        #endregion

        #region Methods

        private void ErrorImpl(string message, Exception e)
        {
            AppendToFile(message, e, "errors.log");
        }

        private void FatalImpl(string message, Exception e)
        {
            // Milliseconds in the name separate most crash reports; two in the same millisecond
            // are separated by GetNextFileName.
            var fileName = string.Format("crashreport-{0:yyyy-MM-ddTHH:mm:ss.fffZ}.log", DateTime.UtcNow);
            WriteToFile(message, e, fileName);
        }

        /// <summary>
        /// Returns the first name that does not exist yet. For "crashreport-X.log" it tries that
        /// name, then "crashreport-X-1.log", then "crashreport-X-2.log" and so on, inserting the
        /// index before the extension.
        /// </summary>
        private static string GetNextFileName(string targetFileName)
        {
            var extension = Path.GetExtension(targetFileName) ?? ".log";

            var index = 0;
            string path = null;

            while (path == null)
            {
                path = targetFileName;
                if (index > 0)
                {
                    path = string.Format("{0}-{1}{2}", targetFileName.Substring(0, targetFileName.Length - extension.Length), index, extension);
                }
                index++;

                if (File.Exists(path))
                {
                    path = null;
                }
            }

            return path;
        }

        /// <summary>
        /// Produces a block framed by "------" lines. It holds a UTC timestamp to the second with
        /// the logger name, then the message, then the exception's full ToString text when one is
        /// given, with sections separated by "---". A trailing blank line separates blocks.
        /// </summary>
        private string CreateLogMessage(object message, Exception e)
        {
            var sb = new StringBuilder();
            sb.AppendLine(LongLineSeperator);
            sb.AppendLine(string.Format("{0:yyyy-MM-ddTHH:mm:ssZ} - {1}", DateTime.UtcNow, Name));
            sb.AppendLine(ShortLineSeperator);
            sb.AppendLine(string.Format("Error message: {0}", message));
            if (e != null)
            {
                sb.AppendLine(ShortLineSeperator);
                sb.AppendLine(Convert.ToString(e));
            }
            sb.AppendLine(LongLineSeperator);
            sb.AppendLine();
            return sb.ToString();
        }

        /// <summary>
        /// The text is built and the name chosen before the try, so only the write and the
        /// notification are guarded. The notification is sent only after a successful write.
        /// </summary>
        private void WriteToFile(object message, Exception e, string fileName)
        {
            var logMessage = CreateLogMessage(message, e);
            var targetFileName = GetNextFileName(Path.Combine(_directoryPath, fileName));
            try
            {
                File.WriteAllText(targetFileName, logMessage);

                _fileSystem.NotifyFileModification(targetFileName);
            }
            catch (Exception)
            {
                // We cannot do anything here.
            }
        }

        /// <summary>
        /// Appends to the fixed file name, creating the file on first use, so errors.log grows with
        /// every error.
        /// </summary>
        private void AppendToFile(object message, Exception e, string fileName)
        {
            var logMessage = CreateLogMessage(message, e);
            var targetFileName = Path.Combine(_directoryPath, fileName);
            try
            {
                File.AppendAllText(targetFileName, logMessage);

                _fileSystem.NotifyFileModification(targetFileName);
            }
            catch (Exception)
            {
                // We cannot do anything here.
            }
        }

        #endregion
    }
}
