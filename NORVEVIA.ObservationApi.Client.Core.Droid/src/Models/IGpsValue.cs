/*
 * Typed value contract exposing a latitude and longitude pair as doubles.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IGpsValue : IValue
	{
		double Latitute { get; }

		double Longitude { get; }
	}
}
