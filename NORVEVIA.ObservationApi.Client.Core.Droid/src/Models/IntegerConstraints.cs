/*
 * Integer range constraint for a property, with a text form of the allowed range.
 */
namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class IntegerConstraints : PropertyConstraints, IDbTable
    {
        public int? MinValue { get; set; }
        public int? MaxValue { get; set; }

        /// <summary>
        /// An unset bound prints as '*': Min 1 and Max 5 give '1 till 5', Max 5 alone gives '* till
        /// 5', and no bounds give an empty string.
        /// </summary>
        public override string ToString()
        {
            if (MinValue.HasValue || MaxValue.HasValue)
            {
                if (!MinValue.HasValue)
                {
                    return "* till " + MaxValue;
                }
                if (!MaxValue.HasValue)
                {
                    return MinValue + " till * ";
                }
                return MinValue + " till " + MaxValue;
            }

            return "";
        }
    }
}
