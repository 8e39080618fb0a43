/*
 * A Sheet that also carries the name of its trial.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class TrialSheet : Sheet
    {
        public string TrialName { get; set; }
    }
}
