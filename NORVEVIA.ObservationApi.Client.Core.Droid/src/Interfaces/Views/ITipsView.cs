/*
 * View contract that receives a collection of tips to display.
 */
using NORVEVIA.ObservationApi.Client.Core.TipsModels;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	public interface ITipsView
	{
		void SetTips(TipsCollection tips);
	}
}
