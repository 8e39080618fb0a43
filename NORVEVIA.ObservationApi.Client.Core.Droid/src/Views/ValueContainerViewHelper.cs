/*
 * Static helpers for value input views. The two ValueContainerChanged overloads run the validator
 * strategy the context holds for a property's type and record the result in the container's
 * HasErrors flag. GetConstraintsHintText turns a property's constraints into hint text, and
 * GetCodeTableValues loads a code table's choices in display order.
 */
using System;
using System.Linq;
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Interfaces;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;

namespace NORVEVIA.ObservationApi.Client.Core.Views
{
    public static class ValueContainerViewHelper
    {
        /// <summary>
        /// Validates the raw text the user entered rather than the container's stored value;
        /// valueString is not written into the container, only HasErrors changes.
        /// </summary>
        public static bool ValueContainerChanged(ObservationApiContext observationApiContext, MutableValueContainer mutableValueContainer, IPropertyViewModel property, string valueString, out string message)
        {
            if (mutableValueContainer == null)
            {
                throw new ArgumentNullException(nameof(mutableValueContainer));
            }
            if (mutableValueContainer.ValueContainer == null)
            {
                throw new ArgumentException("mutableValueContainer.ValueContainer is null", nameof(mutableValueContainer));
            }
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }


            // validate
            var validatorStrategy = observationApiContext.GetValidatorStrategy(property.PropertyTypeId);
            if (validatorStrategy == null)
            {
                // could only be in coding error
                throw new ApplicationException($"validator not found (propertytype id: '{property.PropertyTypeId}')");
            }
            // The flag mirrors the latest result, so a valid entry clears an error left by an
            // earlier invalid one; message comes from the validator in both cases.
            if (validatorStrategy.IsValid(valueString, property.Constraints, out message))
            {
                // valid, reset has errors
                mutableValueContainer.HasErrors = false;
                return true;
            }
            // invalid, set has errors
            mutableValueContainer.HasErrors = true;
            return false;
        }

        /// <summary>
        /// Validates the value already held in mutableValueContainer.ValueContainer, with the same
        /// strategy lookup and flag handling as the string overload.
        /// </summary>
        public static bool ValueContainerChanged(ObservationApiContext observationApiContext, MutableValueContainer mutableValueContainer, IPropertyViewModel property, out string message)
        {
            if (mutableValueContainer == null)
            {
                throw new ArgumentNullException(nameof(mutableValueContainer));
            }
            if (mutableValueContainer.ValueContainer == null)
            {
                throw new ArgumentException("mutableValueContainer.ValueContainer is null", nameof(mutableValueContainer));
            }
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            // validate
            var validatorStrategy = observationApiContext.GetValidatorStrategy(property.PropertyTypeId);
            if (validatorStrategy == null)
            {
                // could only be in coding error
                throw new ApplicationException($"validator not found (propertytype id: '{property.PropertyTypeId}')");
            }
            if (validatorStrategy.IsValid(mutableValueContainer.ValueContainer, property.Constraints, out message))
            {
                // valid, reset has errors
                mutableValueContainer.HasErrors = false;
                return true;
            }
            // invalid, set has errors
            mutableValueContainer.HasErrors = true;
            return false;
        }

        public static string GetConstraintsHintText(IPropertyViewModel property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            // Null constraints give an empty hint rather than null.
            return property.Constraints?.ToString() ?? string.Empty;
        }

        public static CodeTableValue[] GetCodeTableValues(ObservationApiContext context, string codeTableId)
        {
            using (var dbContext = context.DbContextFactory.Create())
            {
                // Sorted by Sequence with DisplayName breaking ties; ToArray runs the query inside
                // the using block, so every row is read before the DbContext is disposed.
                return dbContext
                    .GetItems<CodeTableValue>(x => x.CodeTableId == codeTableId)
                    .OrderBy(x => x.Sequence)
                    .ThenBy(x => x.DisplayName)
                    .ToArray();
            }
        }

    }
}
