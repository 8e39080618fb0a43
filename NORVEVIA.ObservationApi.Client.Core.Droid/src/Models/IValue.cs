namespace NORVEVIA.ObservationApi.Client.Core.Models
{
	/// <summary>
	/// Base interface for definition of a value
	/// </summary>
	public interface IValue
	{
		/// <summary>
		/// Converts to value string.
		/// </summary>
		/// <returns></returns>
		string ToValueString();
	}
}
