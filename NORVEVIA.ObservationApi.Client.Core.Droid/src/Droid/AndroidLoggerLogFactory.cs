using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace NORVEVIA.ObservationApi.Client.Core.Droid
{
    /// <summary>
    /// Log factory that translates log-levels to android log-levels.
    /// </summary>
    public class AndroidLoggerLogFactory : LogFactoryWithCache
    {
        private readonly string _tag;

        /// <summary>
        /// AndroidLoggerLogFactory CTor
        /// Uses the supplied tag as 'log-tag'
        /// </summary>
        public AndroidLoggerLogFactory(string tag)
        {
            _tag = tag;
        }

        /// <summary>
        /// Every logger shares the one tag, and the logger name is written into the message text
        /// instead. A blank tag fails when the first logger is created.
        /// </summary>
        protected override ILogger CreateLogger(string name)
        {
            return new AndroidLogger(name, _tag);
        }
    }
}
