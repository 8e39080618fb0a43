/*
 * Wraps a TrialSheet as a reactive row and decides whether it matches deep-search text, using a
 * display name that the caller computes.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using ReactiveUI;
using System;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels
{
    public class DeepSearchSheetCellModel : ReactiveObject
    {
        private TrialSheet _trialSheet = new TrialSheet();
        public TrialSheet TrialSheet
        {
            get => _trialSheet;
            set { this.RaiseAndSetIfChanged(ref _trialSheet, value); }
        }

        public DeepSearchSheetCellModel(TrialSheet TrialSheet)
        {
            _trialSheet = TrialSheet;
        }

        /// <summary>
        /// Checks for a case-insensitive substring in the description or in the caller's display
        /// name. The delegate may run twice, so it should return the same value each time.
        /// </summary>
        public bool IsResultForSearch(string Text, Func<TrialSheet, string> deepsearchItemDisplayName)
        {
            return (!string.IsNullOrEmpty(TrialSheet.Description) && TrialSheet.Description.ToLower().Contains(Text.ToLower())) ||
                    (!string.IsNullOrEmpty(deepsearchItemDisplayName(TrialSheet)) &&
                     deepsearchItemDisplayName(TrialSheet).ToLower().Contains(Text.ToLower()));
        }
    }

    
}
