/*
 * Presenter for the trials list, built on the synchronization base. It loads trial view models for
 * the view's user on resume and after each synchronization. Sheet counts are reset to -1 so the
 * view asks again for each trial's status, which UpdateTrialStatus computes using a shared
 * per-sheet "has local changes" cache. It also formats trial descriptions with expiration text.
 * The last view passed in is remembered, so synchronization requires OnResume or RefreshTrials to
 * have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Communication;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters.ViewModels;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using NORVEVIA.ObservationApi.Client.Core.TipsModels;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class TrialsPresenter : SynchronizePresenter, ITrialsPresenter
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Unlike the sheet helper, trials beyond this window still show their expiration date,
        /// just without the remaining-time label.
        /// </summary>
        protected int ExpirationDateTimeWarningInDays = 14;
        
        /// <summary>
        /// Null until InitializeTrials has run, so GetTotalSheetCount and AnyTrialHasLocalChanges
        /// need it to have been called first.
        /// </summary>
        private TrialViewModel[] _trials;

        private ITrialsView _trialsView;

        public TrialViewModel[] Trials
        {
            get { return _trials; }
        }

        public string NoTrialsMessage
        {
            get { return "No " + Translator.Translate(TranslatorConstants.Trials) + "\nPlease synchronize first"; }
        }

        public TrialsPresenter(string contextId)
            : base(contextId)
        {}
        
        public void OnResume(ITrialsView view)
        {
            InitializeTrials(view);
                        
            this.ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.Trials);

            // show tips fragment when going to this view and the app settings say we haven't shown it yet (since last reset)
            if (!this.ObservationApiContext.Settings.HasShownTips)
            {
                var tipsCollection = TipsLoader.GetTipsCollection();
                if (tipsCollection.Tips.Count > 0)
                {
                    view.ShowTipsView();
                }
                this.ObservationApiContext.Settings.HasShownTips = true;
            }
        }

        private void InitializeTrials(ITrialsView view)
        {
            // Remembered for the synchronization hooks and for UpdateTrialStatus.
            _trialsView = view;
            List<TrialViewModel> trials = new List<TrialViewModel>();
            
            using (var ctx = ObservationApiContext.DbContextFactory.Create())
            {
                trials = ctx.GetTrialViewModelsForUser(view.UserId).ToList();
            }
            
            // make sure the view "refreshes" the trial status data on resume
            foreach (var trial in trials)
            {
                // -1 marks the status as not yet computed; UpdateTrialStatus replaces it with the
                // real count.
                trial.SheetCount = -1; 
            }
            
            _trials = trials.ToArray();
            
            view.OnTrialsUpdated();
        }

        /// <summary>
        /// Returns at the first changed sheet, so later sheets are neither queried nor cached.
        /// Cache misses are read from the database and stored in the shared map.
        /// </summary>
        private bool IsTrialWithLocalChanges(DbContext ctx, IEnumerable<string> sheetIds)
        {
            using (LogUtils.TimedDebugLog(Log, x => $"Updated IsTrialWithLocalChanges in {x} ms"))
            {
                foreach (var sheetId in sheetIds)
                {
                    if (ObservationApiContext.SheetIsChangedMap.TryGetValue(sheetId, out var hasChanges))
                    {
                        if (hasChanges)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var hasChangesFromDatabase = ctx.IsSheetWithLocalChanges(sheetId);
                        ObservationApiContext.SheetIsChangedMap[sheetId] = hasChangesFromDatabase;
                        
                        if (hasChangesFromDatabase)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }        

        /// <summary>
        /// A null trial stands for the "All sheets" entry.
        /// </summary>
        public string GetTrialDisplayName(TrialViewModel trial)
        {
            return trial?.DisplayName ?? "All " + Translator.Translate(TranslatorConstants.Sheets);
        }
        
        /// <summary>
        /// Trials whose status is not yet updated contribute -1 each. For example, three fresh
        /// trials sum to -3.
        /// </summary>
        public int GetTotalSheetCount()
        {
            return _trials.Sum(t => t.SheetCount);
        }

        public bool AnyTrialHasLocalChanges()
        {
            return _trials.Any(t => t.HasLocalChanges);
        }

        /// <summary>
        /// Being outdated takes precedence over any expiration text. The result is null when there
        /// is no expiration date.
        /// </summary>
        public string GetTrialDescription(TrialViewModel trial)
        {
            if (trial == null)
            {
                return null;
            }

            if (trial.IsOutdated)
            {
                return "Outdated";
            }

            return GetExpirationDateTimeString(trial);
        }

        public bool IsTrialExpired(TrialViewModel trial)
        {
            if (trial == null)
            {
                return false;
            }

            return trial.ExpirationDateTime.IsExpired();
        }

        /// <summary>
        /// Example: 3 days ahead gives "Expires on &lt;date&gt; [4 days]", 30 days ahead gives
        /// "Expires on &lt;date&gt;", and a day already passed gives "Expired".
        /// </summary>
        private string GetExpirationDateTimeString(TrialViewModel trial)
        {  
            // only include expiration date when within ExpirationDateTimeWarningInDays
            // and make it a little more user friendly
            string expirationStr = null;
            if (trial.ExpirationDateTime.HasValue)
            {
                var utcNow = DateTime.UtcNow;
                var d = trial.ExpirationDateTime.Value;
                var expirationDateTime = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, DateTimeKind.Utc);
                
                if ((expirationDateTime - utcNow).TotalDays < ExpirationDateTimeWarningInDays)
                {
                    var exp = ExpirationDateTimeUtilsEx.CreateExpiredDisplayString(utcNow, expirationDateTime);

                    if (!string.IsNullOrEmpty(exp))
                    {
                        expirationStr = "Expires on " + expirationDateTime.ToLocaleFormattedDateString() + " [" + exp + "]";
                    }
                    else
                    {
                        expirationStr = "Expired";
                    }
                }
                else
                {
                    expirationStr = "Expires on " + expirationDateTime.ToLocaleFormattedDateString();
                }
            }

            return expirationStr;
        }

        protected override void UpdateViewAfterSyncImpl()
        {
            if (_trialsView != null)
            {
                // The cache is cleared so change flags are re-read from the database after
                // synchronization. Nothing happens if no view was ever set.
                ObservationApiContext.SheetIsChangedMap.Clear();                
                InitializeTrials(_trialsView);
            }
        }

        /// <summary>
        /// Throws ApplicationException, preventing a full synchronization until a view has been
        /// set. Download-only runs skip this check.
        /// </summary>
        protected override void BeforeStartSynchronizeImpl()
        {
            EnsureTrialsViewIsNotNull();
        }

        private void EnsureTrialsViewIsNotNull()
        {
            if (_trialsView == null)
            {
                throw new ApplicationException("active view is not set");
            }    
        }        

        public void RefreshTrials(ITrialsView view)
        {
            InitializeTrials(view);
        }
        
        /// <summary>
        /// Requires a remembered view for its user id, and sets both the real sheet count and the
        /// local-changes flag on the given trial.
        /// </summary>
        public void UpdateTrialStatus(TrialViewModel trial)
        {
            using (var ctx = ObservationApiContext.DbContextFactory.Create())
            {
                var sheetIds = ctx.GetSheetIdsForTrial(trial.TrialId, _trialsView.UserId);

                var hasLocalChanges = IsTrialWithLocalChanges(ctx, sheetIds);

                trial.SheetCount = sheetIds.Count();
                trial.HasLocalChanges = hasLocalChanges;
            }
        }
    }
}
