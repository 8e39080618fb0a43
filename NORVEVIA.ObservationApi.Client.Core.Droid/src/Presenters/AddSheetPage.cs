/*
 * Pairs one of five page kinds with an integer position; both are plain settable values with no
 * checks or logic.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class AddSheetPage
    {
        public enum Type
        {
            LocationOwner,
            Location,
            LocationProperties,
            SheetDetails,
            Summary
        };

        public Type PageType { get; set; }

        public int Position { get; set; }
    }
}
