/*
 * Empty abstract base, so Property.Constraints can hold any constraint subclass.
 */
namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public abstract class PropertyConstraints
    {
    }
}
