/*
 * Holds a string key, set once in the constructor, behind the ITranslatable interface.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
    public class Translatable : ITranslatable
    {
        public string Key { get; }

        public Translatable(string key)
        {
            Key = key;
        }
    }
}
