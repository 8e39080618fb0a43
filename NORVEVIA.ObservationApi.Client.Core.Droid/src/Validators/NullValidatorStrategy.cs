/*
 * Accepts any input: both overloads set an empty message and return true, whatever the value or
 * constraints, so nothing is ever rejected.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
    using NORVEVIA.ObservationApi.Client.Core.Models;

    public class NullValidatorStrategy : IValidatorStrategy
    {
        public bool IsValid(string input, PropertyConstraints constraints, out string message)
        {
            message = "";
            return true;
        }

        public bool IsValid(IValueContainer input, PropertyConstraints constraints, out string message)
        {
            message = "";
            return true;
        }
    }
}
