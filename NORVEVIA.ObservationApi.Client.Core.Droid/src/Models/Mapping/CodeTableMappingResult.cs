/*
 * Bundles code tables with arrays of code table values, looked up in a dictionary by string key.
 */
using System.Collections.Generic;

namespace NORVEVIA.ObservationApi.Client.Core.Models.Mapping
{
    public class CodeTableMappingResult
    {
        public CodeTable[] CodeTables { get; set; }
        public IDictionary<string, CodeTableValue[]> CodeTableValues { get; set; }
    }
}
