using System.Collections.Generic;
using System;
using NORVEVIA.ObservationApi.Client.Core.Models.View;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
	/// <summary>
	/// Provides a contract for the view that list all sheets.
	/// </summary>
	public interface ISheetOverviewView : ISynchronizableView
	{
		/// <summary>
		/// Gets or sets the trial identifier.
		/// </summary>
		/// <value>
		/// The trial identifier.
		/// </value>
		string TrialId { get; set; }

		/// <summary>
		/// Gets a value indicating whether the sheets are shown grouped by location.
		/// </summary>
		bool ShowSheetsGroupedByLocation { get; }

		/// <summary>
		/// Sets the sheets.
		/// </summary>
		/// <param name="sheets">The sheets.</param>
		void SetSheets(List<SheetGroup> sheets);

		/// <summary>
		/// Creates a sheet confirmation dialog.
		/// </summary>
		/// <param name="title">The title.</param>
		/// <param name="message">The message.</param>
		/// <param name="positiveAction">The positive action.</param>
		/// <param name="negativeAction">The negative action.</param>
		void CreateConfirmationDialog(string title, string message, Action positiveAction, Action negativeAction);

		/// <summary>
		/// Switch the sheet overview to 'select' mode.
		/// </summary>
		void SwitchToSheetSelectionMode();

		/// <summary>
		/// Sets the name of the filtered trial.
		/// </summary>
		/// <param name="name">The name.</param>
		void SetFilteredTrialName(string name);

		/// <summary>
		/// Refreshes the sheets.
		/// </summary>
		void RefreshSheets();

		/// <summary>
		/// Navigates to sheet with the specified identifier
		/// </summary>
		/// <param name="sheetId"></param>
		void NavigateToSheet(string sheetId);

		/// <summary>
		/// Determines if the add sheet button is to be shown
		/// </summary>
		/// <param name="visible"></param>
		void SetAddSheetButtonVisible(bool visible);

		/// <summary>
		/// Called after sync operation is finished
		/// </summary>
		void OnAfterSyncFinished();

		/// <summary>
		/// Render spinner while doing background call
		/// </summary>
		/// <param name="preExecute">Method to be executed before background call</param>
		/// <param name="postExecute">Method to be executed after background, will always get called</param>
		/// <param name="backgroundActions">Methdos to be called as background call</param>
		void LoadSheetsInBackground(Action preExecute, Action postExecute, params Action<Func<bool>>[] backgroundActions);

		/// <summary>
		/// Call this if data is refreshed, stop background task
		/// </summary>
		void CancelLoadSheetsBackgroundTask();
	}
}
