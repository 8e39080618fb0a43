using System;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
	// Format message callback
	public delegate void FormatMessageHandler(string format,
		params object[] args);

	/// <summary>
	/// Defines the various log levels.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Levels rise with severity, so the numbers can be compared directly. For example, Warn
		/// (3) &gt;= Info (2) selects warnings and above. Numbering starts at 1, so
		/// default(LogLevel), which is 0, is not a named level.
		/// </summary>
		Debug = 1,
		/// <summary>
		/// Informational messages about normal operation.
		/// </summary>
		Info = 2,
		/// <summary>
		/// Unexpected situations that the app can recover from.
		/// </summary>
		Warn = 3,
		/// <summary>
		/// Failures of a single operation.
		/// </summary>
		Error = 4,
		/// <summary>
		/// Highest severity, so it passes any minimum-level check.
		/// </summary>
		Fatal = 5
	}

	/// <summary>
	/// Defines a contract for a logger.
	/// </summary>
	public interface ILogger
	{
		/// <summary>
		/// Writes a debug log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		void Debug(Action<FormatMessageHandler> formatMessageCallback);

		/// <summary>
		/// Writes an info log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		void Info(Action<FormatMessageHandler> formatMessageCallback);

		/// <summary>
		/// Writes a warning log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		void Warn(Action<FormatMessageHandler> formatMessageCallback);

		/// <summary>
		/// Writes an error log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		void Error(Action<FormatMessageHandler> formatMessageCallback);

		/// <summary>
		/// Writes a fatal log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		void Fatal(Action<FormatMessageHandler> formatMessageCallback);

		/// <summary>
		/// Writes a debug log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		/// <param name="e">The exception.</param>
		void Debug(Action<FormatMessageHandler> formatMessageCallback, Exception e);

		/// <summary>
		/// Writes an info log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		/// <param name="e">The exception.</param>
		void Info(Action<FormatMessageHandler> formatMessageCallback, Exception e);

		/// <summary>
		/// Writes a warning log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		/// <param name="e">The exception.</param>
		void Warn(Action<FormatMessageHandler> formatMessageCallback, Exception e);

		/// <summary>
		/// Writes an error log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		/// <param name="e">The exception.</param>
		void Error(Action<FormatMessageHandler> formatMessageCallback, Exception e);

		/// <summary>
		/// Writes a fatal log entry.
		/// </summary>
		/// <param name="formatMessageCallback">The format message callback.</param>
		/// <param name="e">The exception.</param>
		void Fatal(Action<FormatMessageHandler> formatMessageCallback, Exception e);
	}
}
