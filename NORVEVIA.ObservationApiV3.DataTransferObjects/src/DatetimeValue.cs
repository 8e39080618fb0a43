/*
 * Value subtype holding a DateTime under dateTime, where a missing field reads as
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class DatetimeValue : Value
    {
        [JsonProperty("dateTime")]
        public DateTime Datetime { get; set; }
    }
}
