namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
	/// <summary>
	/// Defines a contract for a logger that supports buffering and flushing logs.
	/// </summary>
	public interface IBufferedLogger
	{
		/// <summary>
		/// Flushes the buffered logs.
		/// </summary>
		void Flush();
	}
}
