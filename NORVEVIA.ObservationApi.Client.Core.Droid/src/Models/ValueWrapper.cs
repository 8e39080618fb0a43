/*
 * Gives typed, non-nullable read access to a value container through explicit interface members,
 * and checks the discriminator once, at construction.
 */
using System;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ValueWrapper : IIntegerValue, IValue, IStringValue, IDecimalValue, IDatetimeValue, IBooleanValue,
        IGpsValue, ICodeTableValueValue
    {
        /// <summary>
        /// Keeps the reference rather than a copy, so reads see later changes to the container,
        /// while the discriminator check is not repeated.
        /// </summary>
        private readonly IValueContainer _valueContainer;

        /// <summary>
        /// A null container throws ArgumentNullException. A non-null expectedDiscriminator must
        /// equal the container's discriminator, or construction fails; the default null accepts any
        /// discriminator.
        /// </summary>
        public ValueWrapper(IValueContainer valueContainer, string expectedDiscriminator = null)
        {
            _valueContainer = valueContainer ?? throw new ArgumentNullException(nameof(valueContainer));
            if (expectedDiscriminator != null && valueContainer.Discriminator != expectedDiscriminator)
            {
                throw new ApplicationException($"invalid discriminator (expected: '{expectedDiscriminator}', actual: '{valueContainer.Discriminator}')");
            }
        }

        public string ToValueString() => _valueContainer.ToValueString();

        /// <summary>
        /// Each typed getter throws when its slot is null, e.g. reading Integer through a wrapper
        /// of an 'int' container whose Integer was later cleared.
        /// </summary>
        int IIntegerValue.Integer => _valueContainer.Integer ?? throw new ApplicationException("integer value not set");
        string IStringValue.String => _valueContainer.String ?? throw new ApplicationException("string value not set");
        decimal IDecimalValue.Decimal => _valueContainer.Decimal ?? throw new ApplicationException("decimal value not set");
        DateTime IDatetimeValue.Datetime => _valueContainer.Datetime ?? throw new ApplicationException("datetime value not set");
        bool IBooleanValue.Boolean => _valueContainer.Boolean ?? throw new ApplicationException("boolean value not set");
        string ICodeTableValueValue.CodeTableValueId => _valueContainer.CodeTableValueId ?? throw new ApplicationException("codetablevalue value not set");
        double IGpsValue.Latitute => _valueContainer.Latitude ?? throw new ApplicationException("latitude value not set");
        double IGpsValue.Longitude => _valueContainer.Longitude ?? throw new ApplicationException("longitude value not set");
    }
}
