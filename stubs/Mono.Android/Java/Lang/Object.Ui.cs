// Stand-in for the Android host (Mono.Android): Java.Lang.Object, the members the UI library (002) uses: boxing of
// .NET values and arrays into Java objects and back (the explicit conversions and FromArray/ToArray).
using System;
using System.Collections.Generic;

namespace Java.Lang
{
    public partial class Object
    {
        /// <summary>The .NET value a boxed Java object carries (numbers, strings, arrays), or null.</summary>
        internal virtual object BoxedValue => null;

        public static Object FromArray<T>(T[] value)
        {
            return value == null ? null : new JavaArrayBox(value);
        }

        public T[] ToArray<T>()
        {
            if (BoxedValue is Array array)
            {
                var result = new T[array.Length];
                for (var i = 0; i < array.Length; i++)
                {
                    result[i] = (T)array.GetValue(i);
                }

                return result;
            }

            throw new InvalidCastException("The object is not a Java array: " + GetType().Name);
        }

        /// <summary>
        /// These conversions give a JavaValueBox, not a Java.Lang.Integer, Java.Lang.Double or
        /// Java.Lang.Boolean as in Mono.Android, so a type test for those classes fails in this
        /// stub.
        /// </summary>
        public static implicit operator Object(int value) => new JavaValueBox(value);

        public static implicit operator Object(long value) => new JavaValueBox(value);

        public static implicit operator Object(float value) => new JavaValueBox(value);

        public static implicit operator Object(double value) => new JavaValueBox(value);

        public static implicit operator Object(bool value) => new JavaValueBox(value);

        public static implicit operator Object(string value) => value == null ? null : new Java.Lang.String(value);

        public static explicit operator int(Object value) => Convert.ToInt32(Unbox(value));

        public static explicit operator long(Object value) => Convert.ToInt64(Unbox(value));

        public static explicit operator float(Object value) => Convert.ToSingle(Unbox(value));

        public static explicit operator double(Object value) => Convert.ToDouble(Unbox(value));

        public static explicit operator bool(Object value) => Convert.ToBoolean(Unbox(value));

        public static explicit operator string(Object value) => value?.ToString();

        private static object Unbox(Object value)
        {
            if (value == null)
            {
                throw new NullReferenceException();
            }

            return value.BoxedValue ?? throw new InvalidCastException("Not a boxed Java value: " + value.GetType().Name);
        }

        private sealed class JavaArrayBox : Object
        {
            private readonly Array array;

            public JavaArrayBox(Array array)
            {
                this.array = array;
            }

            internal override object BoxedValue => array;

            public override string ToString() => "[" + array.Length + " elements]";
        }

        /// <summary>A .NET number or bool boxed as a Java object (java.lang.Integer, Float...).</summary>
        public sealed class JavaValueBox : Object
        {
            private readonly object value;

            public JavaValueBox(object value)
            {
                this.value = value;
            }

            internal override object BoxedValue => value;

            public override string ToString() => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);

            public override bool Equals(object obj) => obj is JavaValueBox other && Equals(value, other.value);

            public override int GetHashCode() => value?.GetHashCode() ?? 0;
        }
    }
}
