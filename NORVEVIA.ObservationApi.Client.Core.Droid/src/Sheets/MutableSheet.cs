/*
 * Editable copy of a sheet together with the start and end of its property value group. Trial,
 * location and both dates can be assigned only when the object creates a new sheet, while
 * DisplayName has no guard. IsEditAllowed restricts no setter; only Validate enforces it,
 * returning the first failing rule as a translated message.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Sheets
{
    public class MutableSheet
    {
        /// <summary>
        /// Set once in a constructor: a new GUID for a new sheet, the stored id otherwise.
        /// </summary>
        public string SheetId { get; }
        public bool CreateNewSheet { get; }
        private string _locationId;
        private string _trialId;
        private DateTime? _propertyValueGroupStartDateTime;
        private DateTime? _propertyValueGroupEndDateTime;

        private readonly bool _isEditAllowed;

        public bool IsEditAllowed => _isEditAllowed;

        public string TrialId
        {
            get => _trialId;
            set
            {
                CheckIsNew(nameof(TrialId));
                _trialId = value;
            }
        }

        public string LocationId
        {
            get => _locationId;
            set
            {
                CheckIsNew(nameof(LocationId));
                _locationId = value;
            }
        }

        /// <summary>
        /// Settable in every state, including on a sheet that is not editable.
        /// </summary>
        public string DisplayName { get; set; }

        public DateTime? PropertyValueGroupStartDateTime
        {
            get => _propertyValueGroupStartDateTime;
            set
            {
                CheckIsNew(nameof(PropertyValueGroupStartDateTime));
                _propertyValueGroupStartDateTime = value;
            }
        }

        public DateTime? PropertyValueGroupEndDateTime
        {
            get => _propertyValueGroupEndDateTime;
            set
            {
                CheckIsNew(nameof(PropertyValueGroupEndDateTime));
                _propertyValueGroupEndDateTime = value;
            }
        }

        /// <summary>
        /// For a stored sheet the dates come from the given PropertyValueGroup, and editing is
        /// allowed only while the sheet is marked IsNew.
        /// </summary>
        public MutableSheet(Sheet sheet, PropertyValueGroup propertyValueGroup)
        {
            CreateNewSheet = false;
            _isEditAllowed = sheet.IsNew;
            SheetId = sheet.SheetId;
            _trialId = sheet.TrialId;
            _locationId = sheet.LocationId;
            DisplayName = sheet.DisplayName;

            _propertyValueGroupStartDateTime = propertyValueGroup.StartDateTime;
            _propertyValueGroupEndDateTime = propertyValueGroup.EndDateTime;
        }

        /// <summary>
        /// A new sheet starts with every field empty except its id, so Validate fails until trial,
        /// both dates and location are set.
        /// </summary>
        public MutableSheet()
        {
            CreateNewSheet = true;
            _isEditAllowed = true;
            SheetId = $"{Guid.NewGuid():D}";
        }

        /// <summary>
        /// Throws instead of ignoring the assignment, naming the property in the message.
        /// </summary>
        private void CheckIsNew(string propertyName)
        {
            if (!CreateNewSheet)
            {
                throw new ApplicationException("MutableSheet - Not allowed to update property '" + propertyName + "'");
            }
        }

        /// <summary>
        /// Order of checks: editable, trial, start date, end date, location. A missing start or end
        /// date yields the same message, and the two dates are not compared with each other.
        /// </summary>
        public bool Validate(Translator translator, out string errorMessage)
        {
            if (translator == null)
            {
                throw new ArgumentNullException(nameof(translator));
            }

            if (!_isEditAllowed)
            {
                errorMessage = translator.Translate(TranslatorConstants.Sheet) + " is not editable";
                return false;
            }
            if (string.IsNullOrEmpty(_trialId))
            {
                errorMessage = translator.Translate(TranslatorConstants.Trial) + " is required. Please select a " + translator.Translate(TranslatorConstants.Trial);
                return false;
            }
            if (!_propertyValueGroupStartDateTime.HasValue)
            {
                errorMessage = translator.Translate(TranslatorConstants.Sheet) + " date is required. Please fill in a " + translator.Translate(TranslatorConstants.Sheet) + " date";
                return false;
            }
            if (!_propertyValueGroupEndDateTime.HasValue)
            {
                errorMessage = translator.Translate(TranslatorConstants.Sheet) + " date is required. Please fill in a " + translator.Translate(TranslatorConstants.Sheet) + " date";
                return false;
            }
            if (string.IsNullOrEmpty(_locationId))
            {
                errorMessage = translator.Translate(TranslatorConstants.Location) + " is required. Please select a " + translator.Translate(TranslatorConstants.Location);
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }

    }
}
