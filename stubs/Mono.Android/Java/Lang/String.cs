// Stand-in for the Android host (Mono.Android): Java.Lang.String, a Java string wrapping a .NET one.
using Android.Runtime;

namespace Java.Lang
{
    [Register("java/lang/String", DoNotGenerateAcw = true)]
    public sealed partial class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public int Length()
        {
            return _value.Length;
        }

        /// <summary>
        /// Equal to another Java string with the same characters, as Java's equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is String other && other._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override string ToString()
        {
            return _value;
        }
    }
}
