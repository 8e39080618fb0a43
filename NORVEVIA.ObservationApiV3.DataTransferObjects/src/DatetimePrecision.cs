/*
 * Lists datetime precisions; only Date, with value 0, exists.
 */
namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public enum DatetimePrecision
    {
        Date = 0
    }
}
