/*
 * Presenter that, when its view is created, loads the tips collection, hands it to the view and
 * records a tracking event for the tips screen.
 */
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class TipsPresenter : PresenterBase, ITipsPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        public TipsPresenter(string contextId)
            : base(contextId)
        {}
        
        public void OnCreate(ITipsView view)
        {
            Log.Info(m => m("TipsPresenter - OnCreate"));

            var tipsCollection = TipsLoader.GetTipsCollection();
            
            view.SetTips(tipsCollection);
            
            this.ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Tips);
        }
    }
}
