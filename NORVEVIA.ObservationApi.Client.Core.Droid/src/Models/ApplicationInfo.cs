using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    /// <summary>
    /// This is a name and value pair stored in the database. The keys are in
    /// ApplicationInfoConstants.
    /// </summary>
    public class ApplicationInfo : IDbTable
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public static class ApplicationInfoConstants
    {
        /// <summary>
        /// Key used to store version string value
        /// </summary>
        public const string VersionString = "VersionString";

        /// <summary>
        /// Key used to store Database Version
        /// </summary>
        public const string DBVersionString = "DBVersionString";

        /// <summary>
        /// Key used to store restored Database information
        /// </summary>
        public const string IsRestoredDatabaseString = "IsRestoredDatabase";

        /// <summary>
        ///  The stored boolean string for indicating true
        /// </summary>
        public const string BooleanStringTrue = "1";

        /// <summary>
        /// The stored boolean string for indicating false
        /// </summary>
        public const string BooleanStringFalse = "0";


        /// <summary>
        /// Standard values that get inserted when creating a database from scratch
        /// </summary>
        public static IDictionary<string, string> AutoInsertValues = new Dictionary<string, string>
        {
            { VersionString,                VersionInfo.CurrentVersion.VersionString },
            { IsRestoredDatabaseString,     BooleanStringFalse }
        };

    }
}
