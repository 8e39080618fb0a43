/*
 * Ordered key-value pair describing the service, with the same shape as ItemExtraInfoValue.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ServiceExtraInfoValue
    {
        public int Sequence { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
