/*
 * Backs the screen where the user picks which properties are refined for a sheet. On resume, the
 * view mode is recorded and the view receives the item, subitem or overview properties to choose
 * from. ValidateSelectedProperties checks the loader's refined selection before it is accepted,
 * and Cancel restores the loader's saved refinement settings. The presenter keeps no property
 * selection of its own; the selection lives in the context's sheet item loader.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class SelectPropertiesPresenter : PresenterBase, ISelectPropertiesPresenter
    {
        private PropertiesViewMode _mode;

        public SelectPropertiesPresenter(string contextId) : base(contextId)
        {
        }

        private ObservationSheetItemsLoader SheetItemLoader => ObservationApiContext.SheetItemLoader;

        public SheetPropertyView[] RefinableItemProperties => SheetItemLoader.RefinableItemProperties;
        public SheetPropertyView[] RefinableSubitemProperties => SheetItemLoader.RefinableSubitemProperties;

        public bool IsRefineSubitemPropertiesEnabled
        {
            get
            {
                // True when at least one listed sheet item is a subitem; false for an empty list.
                return SheetItemLoader.ListViewSheetItems.Any(x => x.Item.IsSubitem);
            }
        }

        public void Cancel()
        {
            // Discards changes made in the view by restoring the loader's saved refinement
            // settings.
            SheetItemLoader.RestoreSheetRefinementSettings();
        }

        public void OnResumeObservationOverviewSelectPropertiesView(IRefineSelectPropertiesView view, PropertiesViewMode mode)
        {
            _mode = mode;
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.SelectProperties);
            switch (mode)
            {
                case PropertiesViewMode.Items:
                    view.SetRefinableProperties(SheetItemLoader.RefinableItemProperties);
                    break;
                case PropertiesViewMode.Subitems:
                    view.SetRefinableProperties(SheetItemLoader.RefinableSubitemProperties);
                    break;
                case PropertiesViewMode.Overview:
                    view.SetRefinableProperties(SheetItemLoader.Properties);
                    break;
                default:
                    // Any mode outside the three handled values throws.
                    throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }

        public bool ValidateSelectedProperties(ICanShowMessageToUser view)
        {
            // When the refined selection has not changed, nothing is checked, so an unchanged
            // selection always passes.
            if (SheetItemLoader.RefinedPropertiesHaveChanged())
            {
                string message = "";
                // An overview sheet needs only one overview property; other sheets need at least
                // one item property and one subitem property.
                if (SheetItemLoader.IsOverview)
                {
                    if (!SheetItemLoader.RefinedOverviewProperties.Any())
                    {
                        message = $"Please enable at least one {Translator.Translate(TranslatorConstants.Property)}";
                    }
                }
                else
                { 
                    if (!SheetItemLoader.RefinedItemProperties.Any())
                    {
                        message = $"Please enable at least one {Translator.Translate(TranslatorConstants.Property)} for {Translator.Translate(TranslatorConstants.Items)}";
                    }

                    // Checked even when the item check already failed, so both problems are
                    // reported in one message.
                    if (!SheetItemLoader.RefinedSubitemProperties.Any())
                    {
                        if (!string.IsNullOrEmpty(message))
                        {
                            // Example: with both lists empty, the message names items first and
                            // then appends the subitem part after ", and one".
                            message += $", and one {Translator.Translate(TranslatorConstants.Property)} for {Translator.Translate(TranslatorConstants.Subitems)}";
                        }
                        else
                        {
                            message = $"Please enable at least one {Translator.Translate(TranslatorConstants.Property)} for {Translator.Translate(TranslatorConstants.Subitems)}";
                        }
                    }
                }

                // An empty message means the selection is valid; otherwise the user sees the
                // message and false tells the caller not to proceed.
                if (!string.IsNullOrEmpty(message))
                {
                    view.ShowMessageToUser("Properties", message, "Ok");
                    return false;
                }
            }

            return true;
        }
    }
}
