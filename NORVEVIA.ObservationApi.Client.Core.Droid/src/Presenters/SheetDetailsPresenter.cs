/*
 * Shows read-only details of one sheet. OnCreate uses one database context to load the sheet by
 * the view's id, then its property value group, trial and location. It also loads the location
 * owner when the location names one. The label properties return translated, capitalized captions,
 * and the value properties read the loaded records; they return null before OnCreate or when a
 * record was not found. The field list handed to the view comes from the add-sheet wizard
 * presenter.
 */
using System;
using System.Collections.Generic;
using NORVEVIA.ObservationApi.Client.Core.Analytics;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Interfaces.Views;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;
using Location = NORVEVIA.ObservationApi.Client.Core.Models.Location;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class SheetDetailsPresenter : PresenterBase, ISheetDetailsPresenter
    {
        private Sheet _sheet;
        private PropertyValueGroup _propertyValueGroup;
        private Trial _trial;
        private Location _location;
        private LocationOwner _locationOwner;

        public SheetDetailsPresenter(string contextId) : base(contextId)
        {
        }

        public string DateLabelText => Translator.Translate(TranslatorConstants.SheetDate, TranslationOutputStyle.Capitalized);

        /// <summary>
        /// Null if OnCreate found no matching property value group.
        /// </summary>
        public DateTime? SheetDate => _propertyValueGroup?.StartDateTime;

        public string SheetNameLabelText => Translator.Translate(TranslatorConstants.SheetName, TranslationOutputStyle.Capitalized);

        public string SheetDisplayName => _sheet?.DisplayName;

        public string LocationLabelText => Translator.Translate(TranslatorConstants.Location, TranslationOutputStyle.Capitalized);

        public string LocationName => _location?.DisplayName;

        public string LocationOwnerLabelText => Translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Capitalized);

        public string LocationOwnerName => _locationOwner?.DisplayName;

        public string TrialLabelText => Translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Capitalized);

        public string TrialDisplayString => _trial?.DisplayName;

        /// <summary>
        /// Example: if "Sheet" translates to itself, the title is "Sheet details".
        /// </summary>
        public string Title => $"{Translator.Translate(TranslatorConstants.Sheet, TranslationOutputStyle.Capitalized)} details";

        /// <summary>
        /// Falls back to an empty caption when the translator returns null.
        /// </summary>
        public string DescriptionLabelText => Translator.Translate(TranslatorConstants.SheetDescription, TranslationOutputStyle.Capitalized) ?? "";
        public string SheetDescription => _sheet?.Description;

        public void OnCreate(ISheetDetailsView view)
        {
            ObservationApiContext.AnalyticsHelper.TrackView(AnalyticsConstants.Views.SheetDetails);
            String sheetId = view.SheetId;    
            using (var dbContext = ObservationApiContext.DbContextFactory.Create())
            {
                // A missing sheet is the only lookup that throws; the other lookups may leave
                // their fields null.
                _sheet = dbContext.Find<Sheet>(s => s.SheetId == sheetId);
                if (_sheet == null)
                {
                    throw new ApplicationException($"{nameof(SheetDetailsPresenter)} - {nameof(OnCreate)}: No sheet found with id {view.SheetId}");
                }

                _propertyValueGroup = dbContext.Find<PropertyValueGroup>(pvg => pvg.PropertyValueGroupId == _sheet.PropertyValueGroupId);
                _trial = dbContext.Find<Trial>(t => t.TrialId == _sheet.TrialId);
                _location = dbContext.Find<Location>(l => l.LocationId == _sheet.LocationId);
                // No owner lookup is made when the location is missing or has no owner id, so
                // LocationOwnerName stays null.
                if (!string.IsNullOrEmpty(_location?.LocationOwnerId))
                {
                    _locationOwner = dbContext.Find<LocationOwner>(lo => lo.LocationOwnerId == _location.LocationOwnerId);
                }
            }

            // The fields are built after the database context has been disposed.
            var fields = CreateFields();
            view.SetFields(fields);
        }

        /// <summary>
        /// Virtual so a subclass can supply other fields; by default it returns the sheet summary
        /// fields of the wizard presenter obtained from the context.
        /// </summary>
        protected virtual List<AddSheetField> CreateFields()
        {
            return ObservationApiContext.CreateAddSheetWizardPresenter().CreateSheetSummaryFields();
        }

        public bool isUsedInSingleTableView { get; set; }
    }
}
