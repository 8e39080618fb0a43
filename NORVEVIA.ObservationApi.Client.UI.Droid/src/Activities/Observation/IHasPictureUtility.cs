/*
 * Exposes a picture utility through one read-only property that an implementer supplies.
 */
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core;

namespace NORVEVIA.ObservationApi.Client.UI.Droid.Activities.Observation
{
	public interface IHasPictureUtility
	{
		IPictureUtility PictureUtility { get; }
	}
}
