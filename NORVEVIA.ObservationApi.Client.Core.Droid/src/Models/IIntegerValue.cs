/*
 * Typed value contract exposing an int, plus the string form that IValue requires.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface IIntegerValue:IValue
	{
		int Integer { get; }
	}
}
