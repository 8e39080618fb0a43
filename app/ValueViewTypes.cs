using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation.ValueViews;

namespace ObservationApp
{
    /// <summary>
    /// The editor of each property type; the ids are those of the server's property types and
    /// of Core's validators. An unknown id gives null, which the screens report.
    /// </summary>
    public class ValueViewTypes : IGetViewType
    {
        private static readonly Dictionary<string, Type> ViewTypes = new Dictionary<string, Type>
        {
            { "integer", typeof(IntegerView) },
            { "decimal", typeof(DecimalView) },
            { "string", typeof(StringView) },
            { "boolean", typeof(BooleanView) },
            { "datetime", typeof(DatetimeView) },
            { "gps", typeof(GpsView) },
            { "codetablevalue", typeof(CodeTableValueView) }
        };

        public Type GetViewTypeForPropertyTypeId(string propertyTypeId)
        {
            return ViewTypes.TryGetValue(propertyTypeId, out var viewType) ? viewType : null;
        }
    }
}
