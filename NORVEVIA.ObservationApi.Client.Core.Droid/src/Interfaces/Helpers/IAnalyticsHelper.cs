/*
 * Declares an analytics sink for named events, errors and viewed screens. The event method and the
 * error method each have an overload that takes a string-to-string property dictionary for extra
 * context.
 */
using System;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Helpers
{
    public interface IAnalyticsHelper
    {
        void TrackEvent(string name);
        void TrackEvent(string name, IDictionary<string, string> properties);
        void TrackError(Exception exception);
        void TrackError(Exception exception, IDictionary<string, string> properties);
        void TrackView(string viewName);
    }
}
