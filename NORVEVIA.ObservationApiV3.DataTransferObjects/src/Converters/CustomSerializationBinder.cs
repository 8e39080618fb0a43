/*
 * Lets Json.NET write and read type names for the polymorphic value and constraint classes using
 * only the short class name, with no assembly name. BindToName writes the bare name, and
 * BindToType resolves that name back against a fixed list, so only listed classes can be rebuilt
 * from JSON.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORVEVIA.ObservationApiV3.DataTransferObjects.Converters
{
    public class CustomSerializationBinder : ISerializationBinder
    {
        private IList<Type> KnownTypes
        {
            get
            {
                return new List<Type>() { typeof(DecimalValue), typeof(StringValue), typeof(CodeTableValue), typeof(IntegerValue), typeof(GpsValue), typeof(BooleanValue), typeof(DatetimeValue), typeof(CodeTableValueValue),
                           typeof(DecimalConstraints), typeof(StringConstraints), typeof(CodeTableValueConstraints), typeof(GpsConstraints), typeof(IntegerConstraints), typeof(DatetimeConstraints) };
            }
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            // Matches on the simple name only and ignores the assembly, so an unlisted name
            // returns null. Adding a class whose Name equals a listed one would make
            // SingleOrDefault throw for that name.
            return KnownTypes.SingleOrDefault(t => t.Name == typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            typeName = serializedType.Name;
        }
    }
}
