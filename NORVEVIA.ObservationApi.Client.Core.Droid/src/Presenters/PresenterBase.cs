/*
 * Presenters built on this base get a context holder created from a context id, and read the
 * context, its translator and that id through the holder.
 */
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public abstract class PresenterBase : BluetoothPresenterBase
    {
        protected sealed override ObservationApiContextHolder _observationApiContextHolder { get; }

        protected sealed override ObservationApiContext ObservationApiContext => _observationApiContextHolder.Context;
        
        public Translator Translator => ObservationApiContext.Translator;
        
        public string ContextId => _observationApiContextHolder.ContextId;

        protected PresenterBase(string contextId)
        {
            // The holder is set only here, so every later property read goes through this one
            // instance.
            _observationApiContextHolder = new ObservationApiContextHolder(contextId);
        }
    }
}
