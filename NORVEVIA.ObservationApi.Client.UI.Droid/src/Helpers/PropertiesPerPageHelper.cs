using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Helpers
{
    public static class PropertiesPerPageHelper
    {
        /// <summary>
        /// How many property columns of the configured minimum width (in dp) fit into width
        /// pixels; e.g. 1200 px at density 2.0 with a 280 dp minimum gives 2. A width narrower than
        /// one column gives 0, which the pager adapter raises to 1.
        /// </summary>
        public static int CalculatePropertiesPerPage(IObservationPresenter presenter, int width)
        {
            var minimumPropertyViewWidth = DpConverter.DpToPixels(presenter.MinimumPropertyViewWidth);
            return (int)(width / minimumPropertyViewWidth);
        }
    }
}
