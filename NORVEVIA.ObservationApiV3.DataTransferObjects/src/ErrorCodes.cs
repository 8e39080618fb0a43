/*
 * Integer error codes: -1 means no error, 0 to 3 are fixed categories, and custom codes start at
 * 32000.
 */
namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public static class ErrorCodes
    {
        public const int NoError = -1;

        public const int GenericError = 0;

        public const int ConcurrencyError = 1;

        public const int NotFound = 2;

        public const int ValidationError = 3;

        public const int CustomErrorOffset = 32000;
    }
}
