/*
 * Round-trips item values through Json.NET settings that use CustomSerializationBinder. It also
 * checks that the binder rejects a type name it does not list.
 */
using System;
using Newtonsoft.Json;
using NORVEVIA.ObservationApiV3.DataTransferObjects;
using NORVEVIA.ObservationApiV3.DataTransferObjects.Converters;
using Xunit;

namespace ObservationApi.Tests.DataTransferObjects
{
    /// <summary>
    /// The sync writes and reads item values through the binder: short $type names, and only the
    /// listed types may be created.
    /// </summary>
    public class CustomSerializationBinderTests
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { SerializationBinder = new CustomSerializationBinder() };

        [Theory]
        [InlineData(typeof(IntegerValue))]
        [InlineData(typeof(GpsValue))]
        [InlineData(typeof(CodeTableValueValue))]
        public void ItemValueRoundTripsUnderItsShortTypeName(Type valueType)
        {
            // Each value type is created with default field values, since only its $type name
            // matters here.
            var value = (Value)Activator.CreateInstance(valueType);
            var json = JsonConvert.SerializeObject(new ItemPropertyValue { ItemPropertyValueId = "ipv1", PropertyId = "p1", UserId = "u1", Value = value }, Settings);

            // The name written is the bare class name, such as IntegerValue, not an
            // assembly-qualified one.
            Assert.Contains("\"$type\":\"" + valueType.Name + "\"", json);
            var back = JsonConvert.DeserializeObject<ItemPropertyValue>(json, Settings);
            Assert.IsType(valueType, back.Value);
        }

        [Fact]
        public void UnlistedTypeNameIsRefused()
        {
            // Uses the short JSON property names of ItemPropertyValue, with a $type naming a
            // framework type outside the binder's list.
            var json = "{\"ipvId\":\"ipv1\",\"prpId\":\"p1\",\"userId\":\"u1\",\"obsdtm\":\"2020-01-01T00:00:00\",\"value\":{\"$type\":\"System.IO.FileInfo\"}}";

            // ThrowsAny also accepts subclasses of JsonException, so the exact exception type for
            // a refused name is not fixed by this test.
            Assert.ThrowsAny<JsonException>(() => JsonConvert.DeserializeObject<ItemPropertyValue>(json, Settings));
        }
    }
}
