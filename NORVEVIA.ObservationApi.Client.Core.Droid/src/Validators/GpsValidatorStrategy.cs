/*
 * Validates GPS input given either as a "latitude longitude" string or as a value container. The
 * string overload splits and parses the text, then passes both numbers to the container overload,
 * which does the range checks. Empty or null input passes with an empty message.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Validators
{
    using System;

    using NORVEVIA.ObservationApi.Client.Core.Models;

    /// <summary>
    /// Checks a "latitude longitude" pair against valid coordinate ranges.
    /// </summary>
    public class GpsValidatorStrategy : IValidatorStrategy
    {
        public bool IsValid(String input, PropertyConstraints constraints, out String message)
        {
            message = "";

            if (input == "")
            {
                return true;
            }

            double latitude, longitude;
            var parts = input.Split(' ');
            // Splitting is on single spaces, so tokens after the second are ignored ("10 20 x"
            // passes), while a double space yields an empty second token that fails parsing.
            // Parsing uses the current culture.
            if (parts.Length < 2 || !double.TryParse(parts[0], out latitude) || !double.TryParse(parts[1], out longitude))
            {
                message = "Invalid value";
                return false;
            }

            if (latitude != double.NaN && longitude != double.NaN)
            {
                return IsValid(new ValueContainer { Latitude = latitude, Longitude = longitude }, constraints, out message);
            }

            message = "Invalid value";
            return false;
        }

        /// <summary>
        /// Both coordinates null passes; exactly one null fails with an empty message.
        /// </summary>
        public bool IsValid(IValueContainer input, PropertyConstraints constraints, out String message)
        {
            message = "";

            // A missing container counts as no value, like the empty string in the other overload.
            if (input == null)
            {
                return true;
            }

            if (input.Latitude == null && input.Longitude == null)
            {
                return true;
            }

            // null only allowed if the two are linked with AND
            if (input.Latitude == null || input.Longitude == null)
            {
                return false;
            }

            var latitude = input.Latitude.Value;
            var longitude = input.Longitude.Value;

            // Bounds are inclusive, so exactly 90 or -180 pass.
            if (latitude < -90 || latitude > 90)
            {
                message = "Latitude must be between -90 and 90 degrees inclusive.";
                return false;
            }

            // Longitude is checked only after latitude passes, so the message names the first
            // failing coordinate.
            if (longitude < -180 || longitude > 180)
            {
                message = "Longitude must be between -180 and 180 degrees inclusive.";
                return false;
            }

            return true;
        }
    }
}
