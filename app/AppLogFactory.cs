using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Droid;
using NORVEVIA.ObservationApi.Client.Core.Logging;

namespace ObservationApp
{
    /// <summary>
    /// Each logger writes to the Android log, to the event log database (which the user can
    /// view and mail) and, for errors with an exception, to App Center.
    /// </summary>
    public class AppLogFactory : LogFactoryWithCache
    {
        private readonly string _tag;

        public AppLogFactory(string tag)
        {
            _tag = tag;
        }

        protected override ILogger CreateLogger(string name)
        {
            return new AggregateLogger(new ILogger[]
            {
                new AndroidLogger(name, _tag),
                new DbLogger(name),
                new AppCenterLogger(name)
            });
        }
    }
}
