/*
 * Change state of a mutable value container; the Flags attribute lets values be combined with
 * bitwise operators.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    [Flags]
    public enum MutableValueContainerState
    {
        Added = 0,
        Modified = 1,
        Deleted = 2,
        Unchanged = 3
    }
}
