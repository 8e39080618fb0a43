/*
 * Describes a group of sheets with its id, name, description and GroupType, all fixed at
 * construction and exposed read-only.
 */
using System;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.View
{
    public class SheetGroup
    {
        /// <summary>
        /// Type of SheetGroup (Location or Trial).
        /// </summary>
        public enum GroupType
        {
            Location,
            Trial,
            SingleSheetOverviewGroup
        }

        private readonly string _groupId;
        private readonly string _groupName;
        private readonly string _groupDescription;
        private readonly GroupType _groupType;
        /// <summary>
        /// Only the reference is fixed. The caller's list is stored itself, not copied, so later
        /// changes to it show through Sheets.
        /// </summary>
        private readonly List<Sheet> _sheets;

        public string GroupId => _groupId;
        public string GroupName => _groupName;
        public string GroupDescription => _groupDescription;
        public GroupType Type => _groupType;
        public List<Sheet> Sheets => _sheets;

        public SheetGroup(
            GroupType groupType,
            string groupId,
            string groupName,
            string groupDescription,
            List<Sheet> sheets)
        {
            // No argument is checked, so null ids, names or lists are stored as given.
            _groupId = groupId;
            _groupName = groupName;
            _groupType = groupType;
            _sheets = sheets;
            _groupDescription = groupDescription;
        }
    }
}
