/*
 * Null-object constraints strategy: it ignores the context and the property id and always returns
 * null. The private constructor leaves the shared Instance as the only object this class creates.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;

namespace NORVEVIA.ObservationApi.Client.Core
{
    public class NullGetPropertyConstraintsStrategy
        : IGetPropertyConstraintsStrategy
    {
        private NullGetPropertyConstraintsStrategy()
        {
        }

        public PropertyConstraints GetPropertyConstraints(DbContext dbContext, string propertyId)
        {
            return null;
        }

        public static readonly IGetPropertyConstraintsStrategy Instance
                = new NullGetPropertyConstraintsStrategy();
    }
}
