/*
 * Groups fixed lowercase snake_case string identifiers into nested static classes. Views holds
 * screen names, while Events holds one class per event with its Name and, for some events, a
 * parameter key and the values allowed for that key. Every member is a get-only static property
 * returning a literal, so none is a compile-time constant, and none can serve as a switch case
 * label or attribute argument. No state is kept and no call order matters.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Analytics
{
    public static class AnalyticsConstants
    {
        /// <summary>
        /// Renaming a property leaves its value as is, but editing a returned string changes the
        /// identifier for every reader of that property.
        /// </summary>
        public static class Views
        {
            public static string Log { get { return "log"; } }
            public static string Login { get { return "login"; } }
            public static string Trials { get { return "trials"; } }
            public static string Sheets { get { return "sheets"; } }
            public static string Tips { get { return "tips"; } }
            public static string SheetDetails { get { return "sheet_details"; } }
            public static string SelectProperties { get { return "select_properties"; } }
            public static string FilterItemsSelection { get { return "filter_items_selection"; } }
            /// <summary>
            /// The returned text is "sort_items" and does not follow the member name Sort.
            /// </summary>
            public static string Sort { get { return "sort_items"; } }
            public static string FilterPropertyValue { get { return "filter_items_propertyvalue"; } }
            public static string Observe { get { return "observe"; } }
            public static string ObserveGrid { get { return "observe_grid"; } }
            public static string Locations { get { return "locations"; } }
            public static string LocationOwners { get { return "location_owners"; } }
            public static string ExtraItemInfo { get { return "extra_item_info"; } }
            public static string EditLocation { get { return "edit_location"; } }
            public static string BluetoothTest { get { return "bluetooth_test"; } }
            public static string AddSheet { get { return "add_sheet"; } }
            public static string AddLocation { get { return "add_location"; } }
            public static string AddLocationOwner { get { return "add_location_owner"; } }
            public static string AddItem { get { return "add_item"; } }
            public static string AddSubitem { get { return "add_subitem"; } }
            public static string Configuration { get { return "configuration"; } }
        }

        public static class Events
        {
            public static class View
            {
                public static string Name { get { return "view"; } }
                /// <summary>
                /// This is the key of a parameter of the "view" event, separate from the event name
                /// itself.
                /// </summary>
                public static string PropertyViewName { get { return "view_name"; } }
            }

            public static class Login
            {
                /// <summary>
                /// Returns the same "login" text as Views.Login, but the two are separate members,
                /// so changing one leaves the other unchanged.
                /// </summary>
                public static string Name { get { return "login"; } }
                /// <summary>
                /// Type is the parameter key, and TypeOffline and TypeOnline below are its two
                /// values.
                /// </summary>
                public static string Type { get { return "type"; } }

                public static string TypeOffline { get { return "offline"; } }
                public static string TypeOnline { get { return "online"; } }
            }

            public static class Synchronize
            {
                public static string Name { get { return "synchronize"; } }
            }

            public static class TrialSelected
            {
                public static string Name { get { return "trial_selected"; } }
            }

            public static class SaveSheet
            {
                public static string Name { get { return "save_sheet"; } }
                /// <summary>
                /// SaveAction is the parameter key, and SaveActionAdd or SaveActionUpdate are the
                /// values paired with it.
                /// </summary>
                public static string SaveAction { get { return "save_action"; } }

                public static string SaveActionAdd { get { return "add"; } }
                public static string SaveActionUpdate { get { return "update"; } }
            }
        }

    }
}
