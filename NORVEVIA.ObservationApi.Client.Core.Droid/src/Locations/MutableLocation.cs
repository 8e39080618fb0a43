/*
 * Editable copy of a location whose setters enforce two flags fixed at construction. The trial and
 * owner can be set only on an object that will create a new location, and the name and description
 * only while editing is allowed. Validate then reports the first rule that fails as a translated
 * message.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.Locations
{
    public class MutableLocation
    {
        private readonly bool _createsNewLocation;
        private readonly bool _editingAllowed;

        private string _locationId;
        private string _locationOwnerId;
        private string _displayName;
        private string _description;

        private string _trialId;

        public bool CreatesNewLocation => _createsNewLocation;
        public bool EditingAllowed => _editingAllowed;

        public string LocationId => _locationId;

        public string LocationOwnerId
        {
            get => _locationOwnerId;
            set
            {
                CheckCreatesNew(nameof(LocationOwnerId));
                _locationOwnerId = value;
            }
        }

        public string TrialId
        {
            get => _trialId;
            set
            {
                CheckCreatesNew(nameof(TrialId));
                _trialId = value;
            }
        }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                CheckEditAllowed(nameof(DisplayName));
                _displayName = value;
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                CheckEditAllowed(nameof(Description));
                _description = value;
            }
        }

        /// <summary>
        /// A new location can be fully edited and gets a GUID id in the hyphenated "D" format,
        /// which callers cannot change afterwards.
        /// </summary>
        public MutableLocation()
        {
            _createsNewLocation = true;
            _editingAllowed = true;
            _locationId = $"{Guid.NewGuid():D}";
        }

        /// <summary>
        /// Wrapping a stored row never creates a new location, and edits are allowed only while the
        /// row is still marked IsNew; the trial id is not taken from the row and stays null.
        /// </summary>
        public MutableLocation(Location location)
        {
            _createsNewLocation = false;
            _editingAllowed = location.IsNew;
            _locationId = location.LocationId;
            _locationOwnerId = location.LocationOwnerId;
            _displayName = location.DisplayName;
            _description = location.Description;
        }


        /// <summary>
        /// Both guards throw instead of ignoring the assignment, and name the property in the
        /// message.
        /// </summary>
        private void CheckCreatesNew(string propertyName)
        {
            if (!_createsNewLocation)
            {
                throw new ApplicationException("MutableLocation - Not allowed to update property '" + propertyName + "'");
            }
        }

        private void CheckEditAllowed(string propertyName)
        {
            if (!_editingAllowed)
            {
                throw new ApplicationException("MutableLocation - Not allowed to update property '" + propertyName + "'");
            }
        }

        /// <summary>
        /// Checks in order: editable, non-empty display name, then a trial id, which only new
        /// locations need; a wrapped stored row therefore passes without a trial id.
        /// </summary>
        public bool Validate(Translator translator, out string errorMessage)
        {
            if (translator == null)
            {
                throw new ArgumentNullException(nameof(translator));
            }

            if (!_editingAllowed)
            {
                errorMessage = translator.Translate(TranslatorConstants.Location) + " is not editable";
                return false;
            }
            if (string.IsNullOrEmpty(_displayName))
            {
                errorMessage = translator.Translate(TranslatorConstants.Location) + " name is required. Please select fill in a name";
                return false;
            }
            if (string.IsNullOrEmpty(_trialId) && _createsNewLocation)
            {
                errorMessage = translator.Translate(TranslatorConstants.Trial) + " is required for new locations. Please select select a " + translator.Translate(TranslatorConstants.Trial) + " first";
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }

    }
}
