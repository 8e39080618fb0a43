namespace NORVEVIA.ObservationApi.Client.Core
{

    using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;

    /// <summary>
    /// Context passed to a photo view: the parent presenter, sheet, property value group and user.
    /// </summary>
    public class PhotoViewModel
    {

        public IHasObservationPresenter ParentPresenter { get; set; }

        public string SheetId { get; set; }

        public string PropertyValueGroupId { get; set; }

        public string UserId { get; set; }

    }

}
