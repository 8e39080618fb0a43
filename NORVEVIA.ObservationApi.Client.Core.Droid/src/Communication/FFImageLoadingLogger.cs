/*
 * Routes FFImageLoading's log output into the app's logger and prefixes each message with the
 * library name.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using FFImageLoading.Helpers;

namespace NORVEVIA.ObservationApi.Client.Core.Communication
{
    public class FFImageLoadingLogger : IMiniLogger
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public void Debug(string message)
        {
            Log.Debug(m => m("FFImageLoading - " + message));
        }

        public void Error(string errorMessage)
        {
            // Library errors are logged as warnings, and the exception overload keeps the
            // exception attached.
            Log.Warn(m => m("FFImageLoading - " + errorMessage));
        }

        public void Error(string errorMessage, Exception ex)
        {
            Log.Warn(m => m("FFImageLoading - " + errorMessage), ex);
        }
    }
}
