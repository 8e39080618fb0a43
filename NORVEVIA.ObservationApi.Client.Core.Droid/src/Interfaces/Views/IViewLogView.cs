/*
 * View contract that receives a list of log entries from the database layer to display.
 */
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Database;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	public interface IViewLogView
	{
		void SetEntries(List<LogEntry> logEntries);
	}
}
