/*
 * Holds one typed observation value in nullable slots, with Discriminator naming which slot is
 * meant; the property setters keep it in step. The container serializes to compact JSON keys and
 * omits null slots. Callers read the value as text through ToValueString, or as a typed view
 * through the To*Value methods, which wrap this same instance in a ValueWrapper that checks the
 * discriminator. AssignFrom, Copy, Clear and IsEqualTo act on every slot and the discriminator
 * together.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace NORVEVIA.ObservationApi.Client.Core.Models
{
    public class ValueContainer : IValueContainer, IValue
    {
        /// <summary>
        /// Text that ToValueString returns for true and false.
        /// </summary>
        public const string BooleanStringYes = "Yes";
        public const string BooleanStringNo = "No";

        private int? _integer;
        private string _string;
        private decimal? _decimal;
        private DateTime? _datetime;
        private bool? _boolean;
        private double? _latitude;
        private double? _longitude;
        private string _codeTableValueId;

        /// <summary>
        /// Each setter writes its slot and sets Discriminator only when the new value is non-null,
        /// so a null assignment leaves the discriminator as it was. The last non-null assignment
        /// wins: setting Integer = 5 and then String = "a" leaves both slots filled, with
        /// Discriminator 'str'.
        /// </summary>
        [JsonProperty("int", NullValueHandling = NullValueHandling.Ignore)]
        public int? Integer
        {
            get => _integer;
            set
            {
                _integer = value;
                if (value.HasValue)
                {
                    Discriminator = "int";
                }
            }
        }

        [JsonProperty("str", NullValueHandling = NullValueHandling.Ignore)]
        public string String
        {
            get => _string;
            set
            {
                _string = value;
                if (value != null)
                {
                    Discriminator = "str";
                }
            }
        }

        [JsonProperty("dec", NullValueHandling = NullValueHandling.Ignore)]
        public decimal? Decimal
        {
            get => _decimal;
            set
            {
                _decimal = value;
                if (value.HasValue)
                {
                    Discriminator = "dec";
                }
            }
        }

        [JsonProperty("dtm", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? Datetime
        {
            get => _datetime;
            set
            {
                _datetime = value;
                if (value.HasValue)
                {
                    Discriminator = "dtm";
                }
            }
        }

        [JsonProperty("ctv", NullValueHandling = NullValueHandling.Ignore)]
        public string CodeTableValueId
        {
            get => _codeTableValueId;
            set
            {
                _codeTableValueId = value;
                if (value != null)
                {
                    Discriminator = "ctv";
                }
            }
        }

        [JsonProperty("bln", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Boolean
        {
            get => _boolean;
            set
            {
                _boolean = value;
                if (value.HasValue)
                {
                    Discriminator = "bln";
                }
            }
        }

        /// <summary>
        /// Latitude and Longitude share the 'gps' discriminator, so setting either one alone
        /// already marks the container as GPS.
        /// </summary>
        [JsonProperty("lat", NullValueHandling = NullValueHandling.Ignore)]
        public double? Latitude
        {
            get => _latitude;
            set
            {
                _latitude = value;
                if (value.HasValue)
                {
                    Discriminator = "gps";
                }
            }
        }

        [JsonProperty("lng", NullValueHandling = NullValueHandling.Ignore)]
        public double? Longitude
        {
            get => _longitude;
            set
            {
                _longitude = value;
                if (value.HasValue)
                {
                    Discriminator = "gps";
                }
            }
        }

        /// <summary>
        /// Serialized as 'discr'; it can also be set directly, which bypasses the slot setters.
        /// </summary>
        [JsonProperty("discr", NullValueHandling = NullValueHandling.Ignore)]
        public string Discriminator { get; set; }

        /// <summary>
        /// Writes the backing fields directly, so the discriminator is copied from the other
        /// container as it is, not derived from which slots are set.
        /// </summary>
        public void AssignFrom(IValueContainer other)
        {
            _integer = other.Integer;
            _decimal = other.Decimal;
            _datetime = other.Datetime;
            _string = other.String;
            _codeTableValueId = other.CodeTableValueId;
            _boolean = other.Boolean;
            _latitude = other.Latitude;
            _longitude = other.Longitude;
            Discriminator = other.Discriminator;
        }

        /// <summary>
        /// Returns a new, separate ValueContainer with the same slots and discriminator; the result
        /// is always the base type, never a derived one.
        /// </summary>
        public IValueContainer Copy()
        {
            var copy = new ValueContainer();
            copy.AssignFrom(this);
            return copy;
        }

        /// <summary>
        /// Resets every slot and the discriminator, after which IsEmpty is true and ToValueString
        /// returns an empty string.
        /// </summary>
        public void Clear()
        {
            _integer = null;
            _decimal = null;
            _datetime = null;
            _string = null;
            _codeTableValueId = null;
            _boolean = null;
            _latitude = null;
            _longitude = null;
            Discriminator = null;
        }

        /// <summary>
        /// Compares every slot and the discriminator, so two containers with the same slots but
        /// different discriminators are not equal.
        /// </summary>
        public bool IsEqualTo(IValueContainer other)
        {
            return Integer == other.Integer
                   && Decimal == other.Decimal
                   && Datetime == other.Datetime
                   && String == other.String
                   && CodeTableValueId == other.CodeTableValueId
                   && Boolean == other.Boolean
                   && Latitude == other.Latitude
                   && Longitude == other.Longitude
                   && Discriminator == other.Discriminator;
        }

        /// <summary>
        /// Checks only the slots and ignores Discriminator, so a container whose slots were set
        /// back to null counts as empty even if a discriminator remains.
        /// </summary>
        [JsonIgnore]
        public bool IsEmpty =>
            !Integer.HasValue
            && !Decimal.HasValue
            && !Datetime.HasValue
            && !Boolean.HasValue
            && String == null
            && !Latitude.HasValue
            && !Longitude.HasValue
            && CodeTableValueId == null;

        /// <summary>
        /// Each Is* flag reads only the discriminator, not whether the named slot holds a value.
        /// </summary>
        [JsonIgnore] public bool IsInteger => Discriminator == "int";
        [JsonIgnore] public bool IsString => Discriminator == "str";
        [JsonIgnore] public bool IsDecimal => Discriminator == "dec";
        [JsonIgnore] public bool IsBoolean => Discriminator == "bln";
        [JsonIgnore] public bool IsCodeTableValue => Discriminator == "ctv";
        [JsonIgnore] public bool IsDatetime => Discriminator == "dtm";
        [JsonIgnore] public bool IsGps => Discriminator == "gps";

        /// <summary>
        /// Renders the slot that the discriminator selects. An empty container returns an empty
        /// string before the switch, so a stale discriminator never throws here; a non-empty
        /// container with a null or unknown discriminator throws. For example, Latitude 59.5 and
        /// Longitude 10.25 under 'gps' give the two numbers separated by one space.
        /// </summary>
        public string ToValueString()
        {
            if (IsEmpty)
            {
                return string.Empty;
            }
            switch (Discriminator)
            {
                case "int":
                    return Convert.ToString(Integer);
                case "str":
                    return String;
                case "dec":
                    return Convert.ToString(Decimal, CultureInfo.CurrentCulture);
                case "bln":
                    // This branch can see a null Boolean when another slot still holds a value,
                    // e.g. String is set, then Boolean is set to true and back to null.
                    if (!Boolean.HasValue)
                    {
                        return string.Empty;
                    }
                    return Boolean.Value ? BooleanStringYes : BooleanStringNo;
                case "dtm":
                    return Datetime?.ToLocaleFormattedDateString(true) ?? string.Empty;
                case "gps":
                    return Convert.ToString(Latitude) + " " + Convert.ToString(Longitude);
                case "ctv":
                    return CodeTableValueId;
                default:
                    throw new ApplicationException($"unknown discriminator '{Discriminator}'");
            }
        }

        /// <summary>
        /// ToValue wraps without any check. Each typed variant throws at once unless the
        /// discriminator matches its code, e.g. ToIntegerValue on a 'str' container.
        /// </summary>
        public IValue ToValue() => new ValueWrapper(this);
        public IIntegerValue ToIntegerValue() => new ValueWrapper(this, "int");
        public IStringValue ToStringValue() => new ValueWrapper(this, "str");
        public IDecimalValue ToDecimalValue() => new ValueWrapper(this, "dec");
        public IDatetimeValue ToDatetimeValue() => new ValueWrapper(this, "dtm");
        public ICodeTableValueValue ToCodeTableValueValue() => new ValueWrapper(this, "ctv");
        public IBooleanValue ToBooleanValue() => new ValueWrapper(this, "bln");
        public IGpsValue ToGpsValue() => new ValueWrapper(this, "gps");

        /// <summary>
        /// Calls ToValueString, so it also throws for a non-empty container with an unknown
        /// discriminator.
        /// </summary>
        public override string ToString()
        {
            return $"ValueContainer: '{ToValueString()}' ('{Discriminator}')";
        }
    }
}
