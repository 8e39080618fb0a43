/*
 * Declares the presenter for configuring the item footer. OnCreate receives the view, and
 * SaveSettings takes the chosen property ids along with whether the footer is shown.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IConfigureFooterPresenter
    {
        void OnCreate(IConfigureFooterView view);
        void SaveSettings(IConfigureFooterView view, string[] selectedPropertyIds, bool showFooter);
    }
}
