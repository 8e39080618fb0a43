/*
 * Groups four arrays (context informations, their headers, items and values) so they can be passed
 * together as one result.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class ContextInformationMappingResult
    {
        public ContextInformation[] ContextInformations { get; set; }
        public ContextInformationHeader[] ContextInformationHeaders { get; set; }
        public ContextInformationItem[] ContextInformationItems { get; set; }
        public ContextInformationValue[] ContextInformationValues { get; set; }
    }
}
