/*
 * Receives the footer as a list of string key-value pairs to display.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IItemInfoFooterView
    {
        void UpdateItemInfoFooterInView(List<KeyValuePair<string, string>> footerItems);
    }
}
