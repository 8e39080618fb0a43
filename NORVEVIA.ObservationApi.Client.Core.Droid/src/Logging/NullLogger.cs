/*
 * Single shared logger that drops every message; "<null>" fills LoggerBase's required name.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class NullLogger : LoggerBase
    {
        public static readonly ILogger Instance = new NullLogger();

        private NullLogger()
            : base("<null>")
        {
        }
    }
}
