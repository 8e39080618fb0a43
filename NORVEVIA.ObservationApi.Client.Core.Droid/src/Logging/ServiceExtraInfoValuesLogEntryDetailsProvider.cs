/*
 * Reads the service information's extra info values from the database of a context found by id. It
 * exposes them as details attached to a log entry with an optional key prefix, or as a plain
 * dictionary or JSON object. Each call opens and disposes its own database context.
 */
using NORVEVIA.ObservationApi.Client.Core.Database;
using NORVEVIA.ObservationApi.Client.Core.Models;
using NORVEVIA.ObservationApi.Client.Core.Presenters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApi.Client.Core.Logging
{
    public class ServiceExtraInfoValuesLogEntryDetailsProvider : ILogEntryDetailsProvider
    {
        private readonly string _keyPrefix;
        private readonly ObservationApiContextHolder _contextHolder;
        /// <summary>
        /// Not cached in this class; every read goes through the holder.
        /// </summary>
        public ObservationApiContext Context => _contextHolder.Context;


        public ServiceExtraInfoValuesLogEntryDetailsProvider(string contextId, string keyPrefix = null)
        {
            _keyPrefix = keyPrefix;
            _contextHolder = new ObservationApiContextHolder(contextId);
        }

        /// <summary>
        /// All details are built before any is added, and every failure is swallowed, so the entry
        /// gains no details when reading fails. Keys get the prefix when it is non-empty, e.g.
        /// prefix "p_" and key "a" give "p_a".
        /// </summary>
        public void AttachDetailsTo(LogEntry logEntry)
        {
            try
            {
                var details = new LogEntryDetail[0];
                using (var db = this.Context.DbContextFactory.Create())
                {
                    var serviceInfo = db.GetServiceInformation();
                    if (serviceInfo != null)
                    {
                        details = serviceInfo.ExtraInfoValues.Select(x => 
                        {
                            string key = x.Key;
                            if (!string.IsNullOrEmpty(_keyPrefix)) key = $"{_keyPrefix}{key}";
                            return new LogEntryDetail { LogEntryDetailGuid = Guid.NewGuid().ToString(), Key = key, Value = x.Value };
                        }).ToArray(); 
                    }
                }

                logEntry.Details.AddRange(details);
            }
            catch { }
        }

        public string GetLogEntryDetailsAsJsonString()
        {
            return JsonConvert.SerializeObject(GetLogEntryDetailsAsDictionary());
        }

        /// <summary>
        /// No prefix is applied and nothing is caught, so a database error propagates, and a
        /// repeated key makes Add throw. Returns an empty dictionary when there is no service
        /// information.
        /// </summary>
        public Dictionary<string,string> GetLogEntryDetailsAsDictionary()
        {
            var returnValue = new Dictionary<string, string>();

            using (var db = this.Context.DbContextFactory.Create())
            {
                var serviceInfo = db.GetServiceInformation();
                if (serviceInfo != null)
                {
                    foreach (var extraInfoValue in serviceInfo.ExtraInfoValues) 
                        returnValue.Add(extraInfoValue.Key, extraInfoValue.Value);
                }
            }

            return returnValue;
        }
    }
}
