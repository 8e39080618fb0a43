/*
 * Row naming a header, referenced by context information through HeaderId.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class Header : IDbTable
    {
        public string HeaderId { get; set; }
        public string Name { get; set; }
    }
}
