/*
 * Barcode lookup result whose barcode is fixed at construction; Items and ItemsAreNotInFilter are
 * set afterwards, and Items stays null until assigned.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class JumpToBarcodeMatchResult
    {
        public string Barcode { get; private set; }

        public List<ListViewSheetItem> Items { get; set; }

        public bool ItemsAreNotInFilter { get; set; }

        public JumpToBarcodeMatchResult(string barcode)
        {
            Barcode = barcode;
        }
    }
}
