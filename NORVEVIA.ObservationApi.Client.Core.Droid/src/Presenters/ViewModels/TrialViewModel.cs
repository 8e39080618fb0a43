using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels
{
    /// <summary>
    /// Has display information about a trial
    /// </summary>
    public class TrialViewModel
    {
        /// <summary>
        /// TrialId of the trial being depicted
        /// </summary>
        public string TrialId { get; set; }
        /// <summary>
        /// DisplayName of the trial to show on screen
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Description of the trial to show on screen
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// property set containing details
        /// about the sheet header
        /// </summary>
        public string PropertySetId { get; set; }
        /// <summary>
        /// property set containing details
        /// about the sheet items
        /// </summary>
        public string SubitemPropertySetId { get; set; }
        /// <summary>
        /// Location PropertySet to use in the Sheet Wizzard
        /// </summary>
        public string LocationPropertySetId { get; set; }
        /// <summary>
        /// Expiration date of the trial for the user
        /// </summary>
        public DateTime? ExpirationDateTime { get; set; }
        /// <summary>
        /// Is the trial outdated by the webservice
        /// </summary>
        public bool IsOutdated { get; set; }
        /// <summary>
        /// amount of associated sheets
        /// </summary>
        public int SheetCount { get; set; }
        /// <summary>
        /// determines if the user has
        /// non-uploaded changes
        /// </summary>
        public bool HasLocalChanges { get; set; }

        public TrialViewModel()
        {
        }

        /// <summary>
        /// SheetCount and HasLocalChanges are not set here. They stay 0 and false unless the caller
        /// assigns them.
        /// </summary>
        public TrialViewModel(Trial trial, TrialUser trialUser)
        {
            this.TrialId = trial.TrialId;
            this.DisplayName = trial.DisplayName;
            this.Description = trial.Description;
            this.PropertySetId = trial.PropertySetId;
            this.SubitemPropertySetId = trial.SubitemPropertySetId;
            this.LocationPropertySetId = trial.LocationPropertySetId;
            // The expiry and outdated state come from the user's link to the trial, not from the
            // trial itself.
            this.ExpirationDateTime = trialUser.ExpirationDateTime;
            this.IsOutdated = trialUser.IsOutdated;
            this.TranslationKey = trial.TranslationKey;
        }

        public string TranslationKey { get; set; }
    }
}
