/*
 * Typed value contract exposing a code table value identifier as a string.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	public interface ICodeTableValueValue:IValue
	{
		string CodeTableValueId { get; }
	}
}
