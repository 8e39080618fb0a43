/*
 * Lower-case string IDs for seven property types, such as integer, datetime, codetablevalue and
 * gps, so that callers need not repeat the literals.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public static class PropertyTypeConstants
    {
        public const string Integer = "integer";
        public const string String = "string";
        public const string Decimal = "decimal";
        public const string Boolean = "boolean";

        public const string Datetime = "datetime";
        public const string Codetablevalue = "codetablevalue";
        public const string Gps = "gps";
    }
}
