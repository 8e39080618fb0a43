/*
 * Wraps a dictionary whose indexer returns a fixed default for keys never set, instead of
 * throwing. Setting a key adds or overwrites it.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class StateMap<TKey, TValue>
    {
        private readonly TValue _defaultValue;
        private readonly IDictionary<TKey, TValue> _map = new Dictionary<TKey, TValue>();

        public StateMap(TValue defaultValue = default)
        {
            _defaultValue = defaultValue;
        }

        public TValue DefaultValue => _defaultValue;

        public TValue this[TKey index]
        {
            get => _map.TryGetValue(index, out var val) ? val : _defaultValue;
            set => _map[index] = value;
        }
    }
}
