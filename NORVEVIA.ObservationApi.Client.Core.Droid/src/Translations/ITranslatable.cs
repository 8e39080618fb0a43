/*
 * Contract for objects that expose a translation key string.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Translations
{
	public interface ITranslatable
	{
		string Key { get; }
	}
}
