/*
 * Builds user-facing title and description strings for a sheet from a container that bundles the
 * sheet with its trial, location and property value group. Non-empty parts are joined with " | ".
 * A sheet without its own display name gets one generated as "trial | location", and when the
 * sheet does have a name, that generated text moves into the description instead. Expiration text
 * appears only near the deadline, and missing related entities are logged as warnings and yield
 * empty strings. The display methods are virtual, so subclasses can replace individual pieces.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Logging;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    /// <summary>
    /// Only the sheet is mandatory. Trial, location and property value group may be null, and each
    /// helper method checks the ones it needs.
    /// </summary>
    public class SheetDisplayContainer : ISheetDisplayContainer
    {
        public SheetDisplayContainer(Sheet sheet, ViewModels.TrialViewModel trial, Location location, PropertyValueGroup propertyValueGroup)
        {
            Sheet = sheet ?? throw new ArgumentNullException(nameof(sheet));
            Trial = trial;
            Location = location;
            PropertyValueGroup = propertyValueGroup;
        }

        public Sheet Sheet { get; private set; }
        public ViewModels.TrialViewModel Trial { get; private set; }
        public Location Location { get; private set; }
        public PropertyValueGroup PropertyValueGroup { get; private set; }
    }

    public class SheetDisplayHelper
    {
        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Expirations further away than this many days produce no expiration text at all.
        /// </summary>
        protected int ExpirationDateTimeWarningInDays = 14;

        /// <summary>
        /// Returns the sheet's own name, or the generated name when that is empty; the result is
        /// never null.
        /// </summary>
        public virtual string GetSheetDisplayName(ISheetDisplayContainer container)
        {
            var displayName = container.Sheet.DisplayName;

            if (string.IsNullOrEmpty(displayName))
            {
                displayName = GenerateSheetDisplayName(container);
            }

            return displayName ?? "";
        }

        /// <summary>
        /// The part order is outdated flag, expiration, generated name, date range, then sheet
        /// description. Without a property value group the whole description is empty, even if
        /// other parts exist.
        /// </summary>
        public virtual string GetSheetDescription(ISheetDisplayContainer container)
        { 
            if (container.PropertyValueGroup == null)
            {
                Log.Warn(m => m("property-value-group '{0}' not found", container.Sheet.PropertyValueGroupId));
                return string.Empty;
            }

            var dateString = GetPropertyValueGroupDisplayString(container.PropertyValueGroup);

            // we only want to show the generated display name
            // as description when sheet.DisplayName is set
            string subTitle = null;
            if (!string.IsNullOrEmpty(container.Sheet.DisplayName))
            {
                subTitle = GenerateSheetDisplayName(container);
            }

            var expirationDateStr = GetExpirationDateTimeString(container);
            var isOutdatedStr = GetIsOutdatedText(container);
                
            return string.Join(" | ", new[] {isOutdatedStr, expirationDateStr, subTitle, dateString, container.Sheet.Description}.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Example: with showTrialName true the result is "date range | trial name | sheet name". A
        /// null trial yields "", which the filter drops.
        /// </summary>
        public virtual string GetSheetOverviewDisplayName(ISheetDisplayContainer container, bool showTrialName)
        {
            if (container.PropertyValueGroup == null)
            {
                Log.Warn(m => m("property-value-group '{0}' not found", container.Sheet.PropertyValueGroupId));
                return string.Empty;
            }

            var dateString = GetPropertyValueGroupDisplayString(container.PropertyValueGroup);

            var subTitle = container.Sheet.DisplayName;

            var trialTitle = showTrialName ? (container.Trial?.DisplayName ?? "") : null;
            
            return string.Join(" | ", new[] { dateString, trialTitle, subTitle }.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Unlike the other display methods this one does not need the property value group, only
        /// the sheet.
        /// </summary>
        public virtual string GetSheetOverviewDescription(ISheetDisplayContainer container)
        {
            var expirationDateStr = GetExpirationDateTimeString(container);
            var isOutdatedStr = GetIsOutdatedText(container);

            return string.Join(" | ", new[] { isOutdatedStr, expirationDateStr}.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Identical start and end show a single date. Otherwise both sides are joined with "...".
        /// </summary>
        protected virtual string GetPropertyValueGroupDisplayString(PropertyValueGroup propertyValueGroup)
        {
            var startDateTime = propertyValueGroup.StartDateTime;
            var endDateTime = propertyValueGroup.EndDateTime;

            if (!startDateTime.HasValue && !endDateTime.HasValue)
            {
                return string.Empty;
            }

            if (startDateTime.HasValue && endDateTime.HasValue && startDateTime == endDateTime)
            {
                return startDateTime.ToLocaleFormattedDateString();
            }

            var startLocal = startDateTime.ToLocaleFormattedDateString();
            var endLocal = endDateTime.ToLocaleFormattedDateString();
            
            return startLocal + "..." + endLocal;
        }

        /// <summary>
        /// A null location yields an empty name. A null trial yields the location name alone.
        /// </summary>
        protected virtual string GenerateSheetDisplayName(ISheetDisplayContainer container)
        {
            if (container.Location == null)
            {
                Log.Warn(m => m("location '{0}' not found", container.Sheet.LocationId));
                return string.Empty;
            }

            var trialDisplayString = GetTrialDisplayString(container.Trial);
            var locationDisplayString = GetLocationDisplayString(container.Location);

            return trialDisplayString == null ? locationDisplayString : string.Join(" | ", trialDisplayString, locationDisplayString);
        }
        
        protected virtual string GetTrialDisplayString(ViewModels.TrialViewModel trial)
        {
            return trial?.DisplayName;
        }

        protected virtual string GetLocationDisplayString(Location location)
        {
            return location?.DisplayName;
        }
        
        /// <summary>
        /// Returns null rather than an empty string when the sheet is not outdated, so joining
        /// callers filter it out.
        /// </summary>
        public string GetIsOutdatedText(ISheetDisplayContainer container)
        {
            string isOutdatedStr = null;
            if (container.Sheet.IsOutdated)
            {
                isOutdatedStr = "Outdated";
            }
            return isOutdatedStr;
        }

        /// <summary>
        /// Returns null when there is no expiration or it lies outside the warning window.
        /// </summary>
        public string GetExpirationDateTimeString(ISheetDisplayContainer container)
        {
            // only include expiration date when within ExpirationDateTimeWarningInDays
            // and make it a little more user friendly
            string expirationStr = null;
            if (container.Sheet.ExpirationDateTime.HasValue)
            {
                var utcNow = DateTime.UtcNow;
                var d = container.Sheet.ExpirationDateTime.Value;
                // The components are copied into a UTC-kind value without any time zone
                // conversion, dropping sub-second precision. This is needed because
                // CreateExpiredDisplayString throws on non-UTC kinds.
                var expirationDateTime = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second, DateTimeKind.Utc);
                
                // Past expirations give a negative difference and also pass this test. Example: 20
                // days ahead gives null, 3 days ahead gives "Expires on <date> [4 days]", and a
                // day already passed gives "Expired".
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
            }

            return expirationStr;
        }
    }
}
