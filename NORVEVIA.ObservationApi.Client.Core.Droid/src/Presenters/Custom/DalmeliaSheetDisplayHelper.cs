/*
 * Builds the one-line texts shown for a sheet by overriding three SheetDisplayHelper methods. Each
 * joins its parts with " | " and drops null or empty parts, so no stray separators appear. The two
 * display-name and detail methods log a warning and return an empty string when the container has
 * no property value group.
 */
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters.Custom
{
    /// <summary>
    /// An example to show how a single presenter can be rewritten customer wide
    /// by simply registering the new presenter in  <see cref="ObservationSheetsPresenter.CreatePresenter"/> 
    /// </summary>
    public class DalmeliaSheetDisplayHelper : SheetDisplayHelper
    {

        public override string GetSheetOverviewDescription(ISheetDisplayContainer container)
        {
            string description = container.Sheet.Description;
            string expires = GetExpirationDateTimeString(container);
            string isOutdated = GetIsOutdatedText(container);

            // Parts appear in the order outdated text, expiration, description. For example, if
            // the outdated text is empty, expires is "x" and the description is "y", the result is
            // "x | y".
            return string.Join(" | ", new string[] { isOutdated, expires, description }.Where(x => !String.IsNullOrEmpty(x)));

        }

        public override string GetSheetOverviewDisplayName(ISheetDisplayContainer container, bool showTrialName)
        {
            if (container.PropertyValueGroup == null)
            {
                // Returning an empty string rather than going on keeps
                // GetPropertyValueGroupDisplayString from being handed a null group.
                Log.Warn(m => m("property-value-group '{0}' not found", container.Sheet.PropertyValueGroupId));
                return String.Empty;
            }

            string details = GetPropertyValueGroupDisplayString(container.PropertyValueGroup);
            string detailsName = container.Sheet.DisplayName;

            // The sheet display name comes before the group details. If the details are empty,
            // only the name is returned, with no separator.
            return string.Join(" | ", new string[] { detailsName, details }.Where(x => !String.IsNullOrEmpty(x)));
        }

        public override string GetSheetDescription(ISheetDisplayContainer container)
        {
            if (container.PropertyValueGroup == null)
            {
                Log.Warn(m => m("property-value-group '{0}' not found", container.Sheet.PropertyValueGroupId));
                return String.Empty;
            }

            var details = GetPropertyValueGroupDisplayString(container.PropertyValueGroup);
            var expires = GetExpirationDateTimeString(container);
            var isOutdated = GetIsOutdatedText(container);
   

            // Unlike the overview description, this puts the property value group details between
            // the expiration text and the sheet description.
            return string.Join(" | ", new string[]
            { isOutdated, expires, details, container.Sheet.Description }.Where(x => !String.IsNullOrEmpty(x)));
        }
    }
}
