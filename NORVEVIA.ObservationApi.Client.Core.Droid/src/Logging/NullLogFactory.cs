/*
 * Factory that returns the same no-op NullLogger for every name, through one shared instance and a
 * private constructor.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class NullLogFactory : ILogFactory
    {
        public static readonly ILogFactory Instance = new NullLogFactory();

        private NullLogFactory()
        {
        }

        public ILogger GetLogger(string name)
        {
            return NullLogger.Instance;
        }
    }
}
