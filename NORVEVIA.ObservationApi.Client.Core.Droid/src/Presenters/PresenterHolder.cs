using System;
using System.Threading;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// This Holder Class is responsibile for creating Context and respective presenter only when its needed for the first time
    /// </summary>
    /// <typeparam name="TPresenter">the type of the presenter this holder should contain</typeparam>
    public class PresenterHolder<TPresenter>
    {
        private readonly Func<string> _getGetContextIdFunc;

        /// <summary>
        /// Evaluated on every read, so the id may differ until the context is first built.
        /// </summary>
        private string ContextId => _getGetContextIdFunc();

        private readonly Lazy<ObservationApiContext> _context;

        private readonly Lazy<TPresenter> _presenter;

        public ObservationApiContext ObservationApiContext => _context.Value;

        public TPresenter Presenter => _presenter.Value;

        public PresenterHolder(Func<string> getContextIdFunc, Func<ObservationApiContext, TPresenter> getPresenterFunc)
        {
            _getGetContextIdFunc = getContextIdFunc;
            // ExecutionAndPublication makes concurrent first readers share one call to GetContext;
            // the context id is read at that moment, not at construction.
            _context = new Lazy<ObservationApiContext>(() => ObservationApiContextManager.Instance.GetContext(ContextId), LazyThreadSafetyMode.ExecutionAndPublication);
            // Reading Presenter first forces the context to be built first, then passes that same
            // instance to the factory.
            _presenter = new Lazy<TPresenter>(() => getPresenterFunc(ObservationApiContext), LazyThreadSafetyMode.ExecutionAndPublication);
        }
    }
}
