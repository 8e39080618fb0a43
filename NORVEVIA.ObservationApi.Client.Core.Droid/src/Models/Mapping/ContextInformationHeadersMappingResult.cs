/*
 * Carries only an array of Header objects as a single result.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class ContextInformationHeadersMappingResult
    {
        public Header[] Headers { get; set; }
    }
}
