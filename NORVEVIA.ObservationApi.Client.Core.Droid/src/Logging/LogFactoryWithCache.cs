/*
 * Caches one logger per name, so subclasses only say how to build a logger and repeated requests
 * return the stored instance.
 */
using System.Collections.Concurrent;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public abstract class LogFactoryWithCache : ILogFactory
    {
        #region Public Methods and Operators

        public ILogger GetLogger(string name)
        {
            // Under concurrent first requests GetOrAdd may call CreateLogger more than once for a
            // name, but only one result is stored and returned.
            return _cache.GetOrAdd(name, CreateLogger);
        }

        #endregion

        #region Fields

        private readonly ConcurrentDictionary<string, ILogger> _cache = new ConcurrentDictionary<string, ILogger>();

        #endregion

        #region Methods

        protected abstract ILogger CreateLogger(string name);

        #endregion
    }
}
