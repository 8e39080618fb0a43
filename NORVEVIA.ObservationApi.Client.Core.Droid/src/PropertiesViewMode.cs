/*
 * View modes Items, Subitems and Overview, with the values 0 to 2.
 */
namespace NORVEVIA.ObservationApi.Client.Core
{
    public enum PropertiesViewMode
    {
        Items,
        Subitems,
        Overview
    }
}
