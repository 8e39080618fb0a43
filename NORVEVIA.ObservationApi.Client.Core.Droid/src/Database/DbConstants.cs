/*
 * Holds short discriminator strings that tag which kind of value a value container holds, one
 * three-letter code per kind: integer, string, decimal, date-time, code-table value, boolean and
 * GPS.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Database
{
    public static class DbConstants
    {
        public static class ValueContainerDiscriminatorNames
        {
            public const string Integer = "int";
            public const string String = "str";
            public const string Decimal = "dec";
            public const string Datetime = "dtm";
            public const string CodeTableValue = "ctv";
            public const string Boolean = "bln";
            public const string Gps = "gps";
        }
    }
}
