/*
 * Looks up the single PropertyConstraints row of the given table type for a property id. With
 * isConstraintRequired set, a missing row throws an ApplicationException naming the property and
 * the type; otherwise the result is null.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;
using System;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class GenericGetPropertyConstraintsStrategy<TPropertyConstraintsTable>
        : IGetPropertyConstraintsStrategy
        where TPropertyConstraintsTable : PropertyConstraints, new()
    {
        private readonly bool _isConstraintRequired;

        public GenericGetPropertyConstraintsStrategy(bool isConstraintRequired = false)
        {
            _isConstraintRequired = isConstraintRequired;
        }

        public PropertyConstraints GetPropertyConstraints(DbContext dbContext, string propertyId)
        {
            var result = dbContext.GetItems<TPropertyConstraintsTable>(
                            x => x.PropertyId == propertyId)
                    .SingleOrDefault();
            if (_isConstraintRequired && result == null)
            {
                throw new ApplicationException(
                        $"constraints not found for property: '{propertyId}', type: '{typeof(TPropertyConstraintsTable)}'");
            }
            return result;
        }
    }
}
