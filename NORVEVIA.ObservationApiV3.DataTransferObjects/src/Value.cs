/*
 * Empty abstract base for typed values, such as StringValue, held in ItemPropertyValue.Value.
 */
namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public abstract class Value
    {
    }
}
