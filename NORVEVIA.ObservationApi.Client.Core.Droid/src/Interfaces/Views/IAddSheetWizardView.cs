/*
 * View contract for the add-sheet wizard. The presenter reads the user, trial and location ids and
 * sets up the pages and the details and summary fields. The wizard ends by dismissing with a sheet
 * id.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Interfaces.Views
{
    public interface IAddSheetWizardView
    {
        string UserId { get; }
        string TrialId { get; }
        string LocationId { get; }

        void ShowErrorMessage(string title, string message, Action okAction);
        void Dismiss(string sheetId);
        void SetTitle(string title);

        void InitializeWizardPages(List<AddSheetPage> pages);
        void ShowOkCancelMessage(string title, string message, string okButtonText, Action okAction);
        void SetSheetDetailsFields(List<AddSheetField> fields);
        void SetSheetSummaryFields(List<AddSheetField> fields);
    }
}
