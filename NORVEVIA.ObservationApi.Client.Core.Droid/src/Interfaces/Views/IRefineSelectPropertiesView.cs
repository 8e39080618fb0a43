/*
 * View contract that receives the refinable sheet properties as an array and can show messages to
 * the user.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	public interface IRefineSelectPropertiesView : ICanShowMessageToUser
	{
		void SetRefinableProperties(SheetPropertyView[] refinableProperties);
	}
}
