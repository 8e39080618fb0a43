/*
 * Lists the applications that the client can run as, with Undefined as the zero default.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Enums
{
    public enum ApplicationEnum : int
    {
        Undefined = 0,
        Quaviren = 1,
        CropsOnline = 2,
        Mock = 3,
        DalmeliaField = 4
    }
}
