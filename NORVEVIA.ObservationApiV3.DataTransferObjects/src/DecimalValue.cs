/*
 * Value subtype holding a decimal under decimal, where a missing field reads as 0.
 */
using Newtonsoft.Json;
using System;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects
{
    public class DecimalValue : Value
    {
        [JsonProperty("decimal")]
        public decimal Decimal { get; set; }
    }
}
