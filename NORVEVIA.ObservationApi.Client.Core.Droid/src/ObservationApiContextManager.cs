using System;
using System.Collections.Concurrent;

namespace NORVEVIA.ObservationApi.Client.Core
{
    /// <summary>
    /// Keeps track of every instance of <see cref="ObservationApiContext"/>
    /// Use <see cref="ObservationApiContextManager.Instance"/> to get a reference to the manager.
    /// </summary>
    public class ObservationApiContextManager
    {
        /// <summary>
        /// Id that GetDefaultContext looks up; a context must be registered under this exact id to
        /// act as the default.
        /// </summary>
        public const string DefaultContextId = "ctx";

        /// <summary>
        /// Get a reference to the <see cref="ObservationApiContextManager"/>.
        /// </summary>
        public static ObservationApiContextManager Instance => LazyInstance.Value;

        /// <summary>
        /// Lazy&lt;T&gt; defaults to thread-safe initialization, so concurrent first reads of
        /// Instance still build only one manager.
        /// </summary>
        private static readonly Lazy<ObservationApiContextManager> LazyInstance = new Lazy<ObservationApiContextManager>(
            () => new ObservationApiContextManager()
        );

        /// <summary>
        /// Concurrent so Register, TryUnregister and GetContext may run from different threads
        /// without extra locking; keys are context ids and are case-sensitive.
        /// </summary>
        private readonly ConcurrentDictionary<string, ObservationApiContext> _observationApiContextCache =
            new ConcurrentDictionary<string, ObservationApiContext>();

        /// <summary>
        /// Private so Instance is the only way to reach the registry.
        /// </summary>
        private ObservationApiContextManager() { }

        /// <summary>
        /// Register a <see cref="ObservationApiContext"/> instance to the manager.
        /// </summary>
        /// <param name="context">Reference to the <paramref name="context"/> that wants to be registered.</param>
        /// <returns>true, if registeration was successful.</returns>
        public bool Register(ObservationApiContext context) =>
            _observationApiContextCache.TryAdd(context.ContextId, context);

        /// <summary>
        /// Unregister a <see cref="ObservationApiContext"/> instance from the manager.
        /// </summary>
        /// <param name="contextId">Id of the context that wants to be unregistered.</param>
        /// <returns>
        /// Reference to the <see cref="ObservationApiContext"/> that was unregistered, otherwise null. 
        /// </returns>
        public ObservationApiContext Unregister(string contextId) =>
            TryUnregister(contextId, out var result) ? result : null;

        /// <summary>
        /// Unregister a <see cref="ObservationApiContext"/> instance from the manager.
        /// </summary>
        /// <param name="contextId">Id of the context that wants to be unregistered.</param>
        /// <param name="context">
        /// The <see cref="ObservationApiContext"/> instance that was unregistered, otherwise null.
        /// </param>
        /// <returns>true, if unregisteration was successful.</returns>
        public bool TryUnregister(string contextId, out ObservationApiContext context) =>
            _observationApiContextCache.TryRemove(contextId, out context);

        /// <summary>
        /// Get a <see cref="ObservationApiContext"/> instance by <paramref name="contextId"/>.
        /// </summary>
        /// <param name="contextId">Id for the context that wants to be get.</param>
        /// <returns><see cref="ObservationApiContext"/> for the <paramref name="contextId"/> if exists, otherwise null.</returns>
        public ObservationApiContext GetContext(string contextId) => 
            _observationApiContextCache.TryGetValue(contextId, out var context) ? context : null;

        /// <summary>
        /// A convenience method to get an <see cref="ObservationApiContext"/> instance with default context id.
        /// <br/>
        /// Please use this method with caution, since it will <br/>
        /// <c>throw new ApplicationException()</c> error, when there are no registered contexts with default context id.
        /// </summary>
        /// <returns><see cref="ObservationApiContext"/> with default context id.</returns>
        /// <exception cref="ApplicationException"></exception>
        /// <remarks>
        /// Throws <see cref="ApplicationException"/> error, when there are no registered contexts with default context id.
        /// </remarks>
        public ObservationApiContext GetDefaultContext()
        {
            // Returns null rather than throwing when nothing is registered under the default id,
            // which the check below turns into an exception.
            var context = GetContext(DefaultContextId);
            if (context == null)
                throw new ApplicationException("Unable to get default context. No context with default context id");
            return context;
        }
    }
}
