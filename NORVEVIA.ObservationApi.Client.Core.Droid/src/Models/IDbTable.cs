namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Marks a model that maps to a database table.
    /// </summary>
    public interface IDbTable
    {
    }
}
