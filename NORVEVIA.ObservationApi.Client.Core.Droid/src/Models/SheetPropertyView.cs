/*
 * Describes one property of a sheet for display, persisted through SQLite except for the members
 * marked Ignore. Item and subitem membership are derived from whether the matching sequence number
 * is set. The three refinement visibility flags read and write one shared StateMap keyed by
 * PropertiesViewMode, which is created with true as its argument.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using SQLite;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class SheetPropertyView : IPropertyViewModel
    {
        public string PropertyId { get; set; }
        public string Name { get; set; }
        public string PropertyTypeId { get; set; }

        /// <summary>
        /// True if the property has a single value, false if it has multiple values.
        /// </summary>
        /// <value><c>true</c> if is single value property; otherwise, <c>false</c>.</value>
        public bool IsSingleValueProperty { get; set; }

        public int? ItemSequence { get; set; }
        public int? SubitemSequence { get; set; }
        public bool? IsReadOnlyItems { get; set; }
        public bool? PhotosAvailableItems { get; set; }
        public bool? IsReadOnlySubitems { get; set; }
        public bool? PhotosAvailableSubitems { get; set; }

        [Ignore]
        public bool IsItemProperty
        {
            // A property counts as an item property whenever ItemSequence is non-null, including a
            // sequence of 0. This and IsSubitemProperty can both be true at once.
            get { return ItemSequence.HasValue; }
        }

        [Ignore]
        public bool IsSubitemProperty
        {
            get { return SubitemSequence.HasValue; }
        }

        [Ignore]
        public bool IsLastItemProperty { get; set; }
        
        public string ETag { get; set; }

        [Ignore]
        public PropertyConstraints Constraints { get; set; }

        /// <summary>
        /// Readonly so the map instance is never replaced. The three IsVisibleFor properties below
        /// are views onto its Items, Subitems and Overview entries.
        /// </summary>
        private readonly StateMap<PropertiesViewMode, bool> _isVisibleFor = new StateMap<PropertiesViewMode, bool>(true);

        [Ignore]
        public StateMap<PropertiesViewMode, bool> IsVisibleFor
        {
            get { return _isVisibleFor; }
        }

        [Ignore]
        public bool IsVisibleForItemRefinement
        {
            get { return IsVisibleFor[PropertiesViewMode.Items]; }
            set { IsVisibleFor[PropertiesViewMode.Items] = value; }
        }

        [Ignore]
        public bool IsVisibleForSubitemRefinement
        {
            get { return IsVisibleFor[PropertiesViewMode.Subitems]; }
            set { IsVisibleFor[PropertiesViewMode.Subitems] = value; }
        }

        [Ignore]
        public bool IsVisibleForOverviewRefinement
        {
            get { return IsVisibleFor[PropertiesViewMode.Overview]; }
            set { IsVisibleFor[PropertiesViewMode.Overview] = value; }
        }
    }
}
