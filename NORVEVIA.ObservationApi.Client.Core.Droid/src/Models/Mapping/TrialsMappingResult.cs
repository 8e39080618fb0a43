/*
 * Holds mapped trials and trial users, plus dictionaries under string keys of trial items, trial
 * locations and trial location owners.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class TrialsMappingResult
    {
        public Trial[] Trials { get; set; }
        public TrialUser[] TrialUsers { get; set; }
        public IDictionary<string, TrialItem[]> TrialItems { get; set; }
        public IDictionary<string, TrialLocation[]> TrialLocations { get; set; }

        /// <summary>
        /// The setter is internal, so only code in this assembly can assign the owners.
        /// </summary>
        public Dictionary<string, TrialLocationOwner[]> TrialLocationOwners { get; internal set; }
    }
}
