/*
 * Declares the presenter for the add-location-owner screen: label and title texts, an OnCreate
 * that receives the view, and the add action.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IAddLocationOwnerPresenter
    {
        string LocationOwernerNameText { get; }

        string AddLocationOwnerTitle { get; }

        void OnCreate(IAddLocationOwnerView view);

        void AddLocationOwner();
    }
}
