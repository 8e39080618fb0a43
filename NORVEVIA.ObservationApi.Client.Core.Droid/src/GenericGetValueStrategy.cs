/*
 * Checks that a value container's discriminator matches the value interface given as TValueTable,
 * such as "str" for IStringValue. Null or empty containers are always accepted.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class GenericGetValueStrategy<TValueTable>
            : IGetValueStrategy
            where TValueTable : IValue
    {
        public Type ValueType { get; } = typeof(TValueTable);

        private static readonly IDictionary<Type, string> _map = new Dictionary<Type, string>
        {
            [typeof(IIntegerValue)] = "int",
            [typeof(IStringValue)] = "str",
            [typeof(IDecimalValue)] = "dec",
            [typeof(IDatetimeValue)] = "dtm",
            [typeof(ICodeTableValueValue)] = "ctv",
            [typeof(IBooleanValue)] = "bln",
            [typeof(IGpsValue)] = "gps"
        };

        public bool IsValidValue(IValueContainer value)
        {
            if (value == null || value.IsEmpty)
            {
                return true;
            }

            // The lookup matches the exact type, so a TValueTable that only implements one of the
            // mapped interfaces is not found and throws.
            if (!_map.TryGetValue(ValueType, out string discriminator))
            {
                throw new ApplicationException($"unknown value type '{ValueType.FullName}'");
            }

            return value.Discriminator == discriminator;
        }
    }
}
