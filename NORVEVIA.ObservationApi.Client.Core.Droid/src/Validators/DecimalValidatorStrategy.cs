/*
 * Checks decimal input against optional minimum, maximum and scale constraints. The string
 * overload parses with the invariant culture and passes the number to the value overload. The
 * value overload runs the checks and fills in a short error message. Empty text, a null container
 * or null constraints all pass.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
    using System;
    using System.Globalization;

    using NORVEVIA.ObservationApi.Client.Core.Models;

    public class DecimalValidatorStrategy : IValidatorStrategy
    {
        public bool IsValid(String input, PropertyConstraints constraints, out String message)
        {
            message = "";

            if (String.IsNullOrEmpty(input))
            {
                return true;
            }

            // NumberStyles.Any with the invariant culture accepts signs, exponents, currency
            // symbols and comma group separators, so "1,234.5" parses as 1234.5.
            var numberStyle = NumberStyles.Any;
            if (decimal.TryParse(input, numberStyle, System.Globalization.CultureInfo.InvariantCulture, out var parsedDecimal))
            {
                return IsValid(new ValueContainer { Decimal = parsedDecimal }, constraints, out message);
            }

            message = "Invalid value";
            return false;
        }

        public bool IsValid(IValueContainer input, PropertyConstraints constraints, out String message)
        {
            message = "";

            if (input == null || constraints == null)
            {
                return true;
            }

            // A container without a decimal value throws instead of failing validation.
            var decimalValue = input.Decimal ?? throw new ApplicationException("decimal value not set");
            var decimalConstraints = (DecimalConstraints)constraints;

            // A null bound falls back to the matching extreme of decimal, so that side never
            // rejects.
            if (decimalValue <= (decimalConstraints.MaxValue ?? decimal.MaxValue)
                && decimalValue >= (decimalConstraints.MinValue ?? decimal.MinValue))
            {
                // check preferred precision (no blocking)
                if (decimalConstraints.Scale.HasValue)
                {
                    // Rounding to the scale changes the value only when it has more decimal
                    // places. With scale 2, 1.234 rounds to 1.23 and fails, while 1.23 or 1.2
                    // pass.
                    if (Decimal.Round(decimalValue, decimalConstraints.Scale.Value) != decimalValue)
                    {
                        message = String.Format("Max. {0} decimal places", decimalConstraints.Scale);
                        return false;
                    }
                }

                return true;
            }
            if (decimalValue > (decimalConstraints.MaxValue ?? Int32.MaxValue))
            {
                message = "Cannot be larger than " + (decimalConstraints.MaxValue ?? decimal.MaxValue);
            }
            else
            {
                message = "Cannot be smaller than " + (decimalConstraints.MinValue ?? decimal.MinValue);
            }
            return false;
        }
    }
}
