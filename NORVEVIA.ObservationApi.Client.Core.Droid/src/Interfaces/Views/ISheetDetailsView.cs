/*
 * View contract that receives the add-sheet fields as a list and exposes the identifier of the
 * sheet it shows.
 */
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	public interface ISheetDetailsView
	{
		void SetFields(List<AddSheetField> fields);
		string SheetId { get; }
	}
}
