/*
 * Checks integer input against optional minimum and maximum values. The string overload parses the
 * text and passes the result to the value overload, which builds the error message.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
    using System;

    using NORVEVIA.ObservationApi.Client.Core.Models;

    public class IntegerValidatorStrategy : IValidatorStrategy
    {
        public bool IsValid(String input, PropertyConstraints constraints, out String message)
        {
            message = "";
            // The discarded cast throws InvalidCastException when constraints is some other
            // constraints type; null passes through.
            _ = (IntegerConstraints)constraints;

            // Only the empty string passes without parsing. A null input fails int.TryParse and
            // gives "Invalid value", as does text like "1.5" or a number beyond Int32.
            if (input == "")
            {
                return true;
            }

            if (int.TryParse(input, out var parsedInt))
            {
                return IsValid(new ValueContainer { Integer = parsedInt }, constraints, out message);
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

            var integerValue = input.Integer ?? throw new ApplicationException("integer value not set");
            
            var integerConstraints = (IntegerConstraints)constraints;

            // A null bound falls back to the Int32 limit. Example: max 10 and input 12 gives
            // "Cannot be larger than 10".
            if (integerValue <= (integerConstraints.MaxValue ?? Int32.MaxValue)
                && integerValue >= (integerConstraints.MinValue ?? Int32.MinValue))
            {
                return true;
            }
            if (integerValue > (integerConstraints.MaxValue ?? Int32.MaxValue))
            {
                message = "Cannot be larger than " + (integerConstraints.MaxValue ?? Int32.MaxValue);
            }
            else
            {
                message = "Cannot be smaller than " + (integerConstraints.MinValue ?? Int32.MinValue);
            }
            return false;
        }
    }
}
