/*
 * Checks text against an optional regular expression and an optional maximum length. Except for a
 * null container or null constraints, the message holds the number of characters left under the
 * maximum, with a regex note added when the pattern does not match. The string overload only wraps
 * the text in a value container.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
    using System;
    using System.Text.RegularExpressions;

    using NORVEVIA.ObservationApi.Client.Core.Models;

    public class StringValidatorStrategy : IValidatorStrategy
    {
        public bool IsValid(string input, PropertyConstraints constraints, out string message)
        {
            return IsValid(new ValueContainer() {String = input}, constraints, out message);
        }

        public bool IsValid(IValueContainer input, PropertyConstraints constraints, out string message)
        {
            message = "";

            // default if no constraints defined
            var stringValid = true;

            if (input == null || constraints == null)
            {
                return true;
            }

            var stringValue = input.String ?? throw new ApplicationException("string value not set");

            var stringConstraints = (StringConstraints)constraints;

            // no input means OK, use higher level stuff for required handling
            if (String.IsNullOrEmpty(stringValue))
            {
                // Empty text passes even when a regex is set. In that case the message holds the
                // full maximum length, if one is set.
                if (stringConstraints.MaxLength != null)
                {
                    message = stringConstraints.MaxLength.ToString();
                }

                // no error
                return true;
            }

            if (!String.IsNullOrEmpty(stringConstraints.RegEx))
            {
                // Regex.IsMatch finds a match anywhere in the text unless the pattern itself is
                // anchored.
                stringValid = Regex.IsMatch(stringValue, stringConstraints.RegEx);
            }

            if (stringConstraints.MaxLength == null && stringValid)
            {
                // no error
                return true;
            }

            // Worked example: MaxLength 10 with "abc" gives message "7" and passes, while 12
            // characters give "-2" and fail. Without MaxLength the count is empty, so a failed
            // regex leaves only the regex note.
            int? chars = stringConstraints.MaxLength == null
                ? new int?()
                : stringConstraints.MaxLength - stringValue.Length;
            message = chars.ToString();

            if (stringValue.Length <= stringConstraints.MaxLength && stringConstraints.MaxLength != null &&
                stringValid)
            {
                // no error
                return true;
            }

            if (!stringValid)
            {
                message += String.Format("\nRegEx does not match {0}", stringConstraints.RegEx);
            }

            return false;
        }
    }
}
