/*
 * Tracks one property value being edited against a snapshot of its starting value. The
 * constructor, or a later SetPropertyValue, takes the live container and stores a copy of it as
 * the original. Edits change the live container in place, and State compares the live container
 * with the copy to classify the change. The typed accessors return the live container cast to an
 * item or location property value, or null when it is the other kind.
 */
using System;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core.Presenters
{
    public class MutableValueContainer
    {
        private IValueContainer _valueContainer;
        private IValueContainer _originalValue;
        private string _propertyId;

        public IValueContainer ValueContainer { get { return _valueContainer; } }
        public IValueContainer OriginalValue { get { return _originalValue; } }
        public string PropertyId { get { return _propertyId; } }
        public bool HasErrors { get; set; }

        public MutableValueContainer(IValueContainer valueContainer, string propertyId)
        {
            _propertyId = propertyId ?? throw new ArgumentNullException(nameof(propertyId));
            // Both arguments are required; a null one throws before any state is set.
            IValueContainer propertyValue = valueContainer ?? throw new ArgumentNullException(nameof(valueContainer));
            SetPropertyValue(propertyValue);
        }

        public MutableValueContainerState State
        {
            get
            {
                // The checks run in order: empty to filled is Added, filled to empty is Deleted,
                // and otherwise differing content is Modified. For example, empty then "5" gives
                // Added, and "5" then "7" gives Modified.
                if ((OriginalValue == null || OriginalValue.IsEmpty) && !_valueContainer.IsEmpty) { return MutableValueContainerState.Added; }
                if (OriginalValue != null && !OriginalValue.IsEmpty && _valueContainer.IsEmpty) { return MutableValueContainerState.Deleted; }
                // With no original, an empty current value falls through to Unchanged.
                if (OriginalValue == null) { return MutableValueContainerState.Unchanged; }
                else if (!OriginalValue.IsEqualTo(_valueContainer)) { return MutableValueContainerState.Modified; }
                return MutableValueContainerState.Unchanged;
            }
        }

        public void ClearCurrentValue()
        {
            // Clears in place and leaves the original snapshot untouched, so State becomes Deleted
            // if the original held a value.
            _valueContainer.Clear();
        }

        public void UpdateCurrentValue(IValueContainer newValue)
        {
            if(newValue == null) { throw new ArgumentNullException(nameof(newValue)); }
            // The live container object is kept and assigned from the new value, so references to
            // it held elsewhere stay valid.
            _valueContainer.AssignFrom(newValue);
        }

        public void SetPropertyValue(IValueContainer propertyValue)
        {
            // Resets the baseline: the given container becomes live and its copy becomes the
            // original, so earlier edits no longer count as changes.
            _valueContainer = propertyValue;
            _originalValue = propertyValue.Copy();
        }

        public ItemPropertyValue ValueContainerAsItemPropertyValue()
        {
            return _valueContainer as ItemPropertyValue;
        }

        public LocationPropertyValue ValueContainerAsLocationropertyValue()
        {
            return _valueContainer as LocationPropertyValue;
        }
    }
}
