/*
 * Plain result object with two independently settable flags, IsAlive and Unauthorized.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public class IsAliveResult
    {
        public bool IsAlive { get; set; }
        public bool Unauthorized { get; set; }
    }
}
