/*
 * Plain data holder for one overview row: an item id, its property values and three flags.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class ObservationOverviewItem
    {
        public string ItemId { get; set; }
        /// <summary>
        /// Stays null until assigned, since no list is created here.
        /// </summary>
        public List<ObservationOverviewValue> ObservationOverviewValues { get; set; }
        public bool IsParentItem { get; set; }
        public bool IsSubitem { get; set; }
        public bool IsContextInfoCurrentItem { get; set; }
    }
}
