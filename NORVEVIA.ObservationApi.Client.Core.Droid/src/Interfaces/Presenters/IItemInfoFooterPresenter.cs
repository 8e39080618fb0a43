/*
 * Declares the presenter for the item info footer, tied to the view's create, resume and destroy
 * steps. UpdateItemInfoFooter also refreshes the properties list unless false is passed.
 * ShowItemInfoFooter answers whether the footer appears.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters
{
    public interface IItemInfoFooterPresenter
    {
        void OnCreateItemInfoFooterView(IItemInfoFooterView view);
        void OnResumeItemInfoFooterView(IItemInfoFooterView view);
        void OnDestroyItemInfoFooterView();
        void UpdateItemInfoFooter(IItemInfoFooterView view, bool refreshPropertiesList = true);

        void OnAfterFooterSettingsChanged(IItemInfoFooterView view);
        bool ShowItemInfoFooter();
    }
}
