/*
 * Holds the editable fields of a location owner and enforces which of them may change. The
 * parameterless constructor makes a new owner with a generated id that is open to edits and to
 * setting TrialId. The other constructor copies a stored owner, allows DisplayName edits only if
 * that owner IsNew, and refuses TrialId. Validate reports the first problem it finds as a
 * translated message.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using NORVEVIA.ObservationApi.Client.Core.Translations;

namespace NORVEVIA.ObservationApi.Client.Core.LocationOwners
{
    public class MutableLocationOwner
    {
        private bool _createsNewLocationOwner;
        private bool _editingAllowed;
        private string _locationOwnerId;
        private string _displayName;
        private string _trialId;

        public bool CreatesNewLocationOwner
        {
            get { return _createsNewLocationOwner; }
        }

        public bool EditingAllowed
        {
            get { return _editingAllowed; }
        }

        public string LocationOwnerId
        {
            get { return _locationOwnerId; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                CheckEditAllowed("DisplayName");
                _displayName = value;
            }
        }

        public string TrialId
        {
            get { return _trialId; }
            set
            {
                CheckCreatesNew("TrialId");
                _trialId = value;
            }
        }

        public MutableLocationOwner()
        {
            _createsNewLocationOwner = true;
            _editingAllowed = true;
            // The "D" format gives 32 hex digits in hyphenated groups of 8-4-4-4-12 characters.
            _locationOwnerId = $"{Guid.NewGuid():D}";
        }

        /// <summary>
        /// TrialId is not copied and stays null; Validate accepts that because its trial check
        /// applies only to new owners.
        /// </summary>
        public MutableLocationOwner(LocationOwner locationOwner)
        {
           _createsNewLocationOwner = false;
           _editingAllowed = locationOwner.IsNew;

            _locationOwnerId = locationOwner.LocationOwnerId;
            _displayName = locationOwner.DisplayName;
        }

        private void CheckCreatesNew(string propertyName)
        {
            if (!_createsNewLocationOwner)
            {
                throw new ApplicationException($"{nameof(MutableLocationOwner)} - Not allowed to update property '{propertyName}'");
            }
        }

        /// <summary>
        /// Both checks throw rather than ignore the assignment, so a setter call on a locked owner
        /// fails at the caller.
        /// </summary>
        private void CheckEditAllowed(string propertyName)
        {
            if (!_editingAllowed)
            {
                throw new ApplicationException($"{nameof(MutableLocationOwner)} - Not allowed to update property '{propertyName}'");
            }
        }

        /// <summary>
        /// Checks run in the order editability, name, trial, and only the first failure is
        /// reported; a null translator throws instead of returning false. An empty name fails the
        /// same way a null one does.
        /// </summary>
        public bool Validate(Translator translator, out string errorMessage)
        {
            if(translator == null)
            {
                throw new ArgumentNullException(nameof(translator));
            }
            if (!_editingAllowed)
            {
                errorMessage = $"{translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default)} is not editable";
                return false;
            }
            if(string.IsNullOrEmpty(_displayName))
            {
                errorMessage = $"{translator.Translate(TranslatorConstants.LocationOwner, TranslationOutputStyle.Default)} name is required. Please select fill in a name";
                return false;
            }
            if (string.IsNullOrEmpty(_trialId) && _createsNewLocationOwner)
            {
                errorMessage = $"{translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Default)} is required for new location owners. Please select select a {translator.Translate(TranslatorConstants.Trial, TranslationOutputStyle.Default)} first";
                return false;
            }
            errorMessage = string.Empty;
            return true;
        }
    }
}
