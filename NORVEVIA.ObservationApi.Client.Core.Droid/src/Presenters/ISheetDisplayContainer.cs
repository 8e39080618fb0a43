/*
 * Read-only bundle of a sheet, its trial view model, its location and its property value group, so
 * they can be passed around as one object.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
	public interface ISheetDisplayContainer
	{
		Sheet Sheet { get; }

		TrialViewModel Trial { get; }

		Location Location { get; }

		PropertyValueGroup PropertyValueGroup { get; }
	}
}
