/*
 * Strategy that checks an IValueContainer's value and exposes a value Type.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public interface IGetValueStrategy
    {
        bool IsValidValue(IValueContainer value);
        Type ValueType { get; }
    }
}
