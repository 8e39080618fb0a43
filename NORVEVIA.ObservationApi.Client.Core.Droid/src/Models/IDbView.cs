namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// Marks a model that maps to a database view.
    /// </summary>
    public interface IDbView
    {
    }
}
