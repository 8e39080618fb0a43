/*
 * Holds the sheets produced by a mapping.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class SheetsMappingResult
    {
        public Sheet[] Sheets { get; set; }
    }
}
