/*
 * Resolves an ObservationApiContext by id on first use. The id comes from a fixed string or a
 * delegate, and both are wrapped in Lazy. The context is looked up in
 * ObservationApiContextManager.Instance only when Context is first read, and the lookup fails if
 * the id is not registered.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    using System;

    public class ObservationApiContextHolder
    {
        private readonly Lazy<string> _contextId;
        private readonly Lazy<ObservationApiContext> _context;

        public string ContextId => _contextId.Value;

        public ObservationApiContext Context => _context.Value;

        public ObservationApiContextHolder(string contextId) : this(() => contextId)
        {
        }

        public ObservationApiContextHolder(Func<string> contextId)
        {
            // Only the delegate is checked here; it runs when ContextId or Context is first read,
            // not at construction.
            if (contextId == null) throw new ArgumentNullException(nameof(contextId));

            _contextId = new Lazy<string>(contextId);

            _context = new Lazy<ObservationApiContext>(CreateObservationApiContext);
        }

        private ObservationApiContext CreateObservationApiContext()
        {
            var context = ObservationApiContextManager.Instance.GetContext(ContextId);

            // Under Lazy's default thread-safety mode, an exception thrown from this factory is
            // cached and rethrown on every later read of Context.
            if (context == null)
                throw new ApplicationException($"context '{ContextId}' is not registered");

            return context;
        }
    }
}
