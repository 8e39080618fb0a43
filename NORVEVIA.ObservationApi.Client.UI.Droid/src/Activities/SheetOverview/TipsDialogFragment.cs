using System.Linq;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

using NORVEVIA.ObservationApi.Client.Core;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.SheetOverview
{
    /// <summary>
    /// The tips of the application, shown once over the trials screen (TrialsPresenter decides when
    /// and marks them shown); one row per tip, closed by its button.
    /// </summary>
    public class TipsDialogFragment : DialogFragment, ITipsView
    {
        private ITipsPresenter _presenter;
        private ListView _tipsListView;

        public static TipsDialogFragment GetInstance()
        {
            return new TipsDialogFragment();
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetStyle(StyleNoTitle, Theme);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.TipsDialogView, container, false);

            _tipsListView = view.FindViewById<ListView>(Resource.Id.lvTips);
            view.FindViewById<Button>(Resource.Id.btnCloseTips).Click += (sender, e) => Dismiss();

            return view;
        }

        /// <summary>
        /// The presenter hands the tips over as soon as it is given the view, so the list must
        /// exist by then.
        /// </summary>
        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);

            _presenter = ObservationApiContextManager.Instance.GetDefaultContext().CreateTipsPresenter();
            _presenter.OnCreate(this);
        }

        /// <summary>
        /// The loader already keeps only the Android tips; images are not shown, only the title
        /// and text of each tip.
        /// </summary>
        public void SetTips(TipsCollection tips)
        {
            var rows = tips.Tips.Select(t => t.Title + "\n" + t.FullText).ToList();
            _tipsListView.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleListItem1, rows);
        }
    }
}
