/*
 * Two observe views, Sheet and Grid, with the values 0 and 1.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public enum ObserveViewType
    {
        Sheet,
        Grid
    }
}
