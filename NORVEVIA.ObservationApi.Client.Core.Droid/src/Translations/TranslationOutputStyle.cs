/*
 * Casing choices for translated output: default, capitalized or uppercase.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
    public enum TranslationOutputStyle
    {
        Default,
        Capitalized,
        Uppercase
    }
}
