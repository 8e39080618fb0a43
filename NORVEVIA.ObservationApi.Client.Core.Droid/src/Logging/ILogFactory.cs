namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
	/// <summary>
	/// Defines a contract for a log factory.
	/// </summary>
	public interface ILogFactory
	{
		/// <summary>
		/// Gets the logger with the specified name.
		/// </summary>
		/// <param name="name">The name of the logger.</param>
		/// <returns></returns>
		ILogger GetLogger(string name);
	}
}
